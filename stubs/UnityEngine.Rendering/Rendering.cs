// Stand-in for Unity's UnityEngine.Rendering (not the real engine): post-processing volumes as plain
// state holders. Nothing is drawn; a volume's profile keeps its effect overrides and their parameter
// values. (SortingGroup, in the same namespace, is in stubs/UnityEngine/Rendering.cs.)
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering
{
    /// <summary>Applies a profile of post-processing overrides.</summary>
    public class Volume : MonoBehaviour
    {
        public VolumeProfile profile;
    }

    /// <summary>The effect overrides of a volume.</summary>
    public class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        /// <summary>Host side: adds an override of type T (as the inspector's "Add Override" does).</summary>
        public T Add<T>() where T : VolumeComponent, new()
        {
            var component = new T();
            components.Add(component);
            return component;
        }

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            component = components.OfType<T>().FirstOrDefault();
            return component != null;
        }
    }

    /// <summary>One effect override; active turns it on or off.</summary>
    public class VolumeComponent : ScriptableObject
    {
        public bool active = true;
    }

    /// <summary>One value of an effect override.</summary>
    public class VolumeParameter<T>
    {
        public T value;

        public VolumeParameter(T value) { this.value = value; }
    }

    public class FloatParameter : VolumeParameter<float>
    {
        public FloatParameter(float value) : base(value) { }
    }

    public class MinFloatParameter : FloatParameter
    {
        public float min;

        public MinFloatParameter(float value, float min) : base(value) { this.min = min; }
    }

    public class ClampedFloatParameter : FloatParameter
    {
        public float min, max;

        public ClampedFloatParameter(float value, float min, float max) : base(value)
        {
            this.min = min;
            this.max = max;
        }
    }
}
