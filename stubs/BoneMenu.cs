// Stand-in for BoneLib's BoneMenu, the in-game settings menu, which no registry serves. A page
// keeps its name and its elements in order, and each element does what a player does with it.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BoneLib.BoneMenu
{
    public abstract class Element
    {
        protected Element(string name, Color color) { ElementName = name; ElementColor = color; }

        public string ElementName { get; }
        public Color ElementColor { get; }
    }

    public sealed class Page : Element
    {
        Page(string name, Color color) : base(name, color) { }

        public static Page Root { get; } = new Page("BoneMenu", Color.white);

        public List<Element> Elements { get; } = new List<Element>();

        T Add<T>(T element) where T : Element { Elements.Add(element); return element; }

        public Page CreatePage(string name, Color color) => Add(new Page(name, color));

        public BoolElement CreateBool(string name, Color color, bool startValue, Action<bool> callback)
            => Add(new BoolElement(name, color, startValue, callback));

        public FloatElement CreateFloat(string name, Color color, float startValue, float increment,
            float minValue, float maxValue, Action<float> callback)
            => Add(new FloatElement(name, color, startValue, increment, minValue, maxValue, callback));

        public FunctionElement CreateFunction(string name, Color color, Action callback)
            => Add(new FunctionElement(name, color, callback));
    }

    public sealed class BoolElement : Element
    {
        readonly Action<bool> callback;

        internal BoolElement(string name, Color color, bool value, Action<bool> callback) : base(name, color)
        {
            Value = value;
            this.callback = callback;
        }

        public bool Value { get; private set; }

        public void Toggle()
        {
            Value = !Value;
            callback?.Invoke(Value);
        }
    }

    public sealed class FloatElement : Element
    {
        readonly float increment, min, max;
        readonly Action<float> callback;

        internal FloatElement(string name, Color color, float value, float increment, float min, float max,
            Action<float> callback) : base(name, color)
        {
            Value = value;
            this.increment = increment;
            this.min = min;
            this.max = max;
            this.callback = callback;
        }

        public float Value { get; private set; }

        public void Increase() => Set(Value + increment);
        public void Decrease() => Set(Value - increment);

        void Set(float v)
        {
            Value = Mathf.Clamp(v, min, max);
            callback?.Invoke(Value);
        }
    }

    public sealed class FunctionElement : Element
    {
        readonly Action callback;

        internal FunctionElement(string name, Color color, Action callback) : base(name, color) => this.callback = callback;

        public void Press() => callback?.Invoke();
    }
}
