/*
 * Pairs a name with a float in two mutable public fields, and Create is a factory that does the
 * same as calling the constructor.
 */
using CocosSharp;
using Microsoft.Xna.Framework.Graphics;


namespace NamedValues
{
    internal class NamedFloat
    {
        public NamedFloat(string name, float value)
        {
            Name = name;
            Value = value;
        }

        public static NamedFloat Create(string name, float value)
        {
            return new NamedFloat(name, value);
        }

        public string Name;
        public float Value;
    }
}
