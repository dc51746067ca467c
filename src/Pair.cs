using System;

/// <summary>
/// Two values of possibly different types, kept together.
/// </summary>
[Serializable]
public class Pair<T1, T2>
{
    public T1 first;
    public T2 second;

    public Pair()
    {
    }

    public Pair(T1 first, T2 second)
    {
        this.first = first;
        this.second = second;
    }
}

/// <summary>
/// Two values of the same type.
/// </summary>
[Serializable]
public class Pair<T> : Pair<T, T>
{
    public Pair()
    {
    }

    public Pair(T first, T second) : base(first, second)
    {
    }
}
