using System;

namespace SaveableSystem
{
    /// <summary>
    /// One global variable in a save file: its name and its value written as text.
    /// </summary>
    [Serializable]
    public class StringPair
    {
        public string key;
        public string value;

        /// <summary>
        /// Used when a save file is read back.
        /// </summary>
        public StringPair()
        {
        }

        public StringPair(string key, string value)
        {
            this.key = key;
            this.value = value;
        }
    }
}
