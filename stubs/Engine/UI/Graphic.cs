// Stand-in for UnityEngine.UI.Graphic, Image, RawImage and Text: what a graphic shows (colour, sprite,
// texture, text) and whether raycasts hit it; the enabled ones are what EventSystem.RaycastAll tests.
// Nothing renders; the plain renderer prints a text each time it changes while on screen.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        internal static readonly List<Graphic> Enabled = new();

        private Color _color = Color.white;
        public bool raycastTarget = true;

        public virtual Color color
        {
            get => _color;
            set => _color = value;
        }

        public RectTransform rectTransform => transform as RectTransform;

        protected override void OnEnable() => Enabled.Add(this);

        protected override void OnDisable() => Enabled.Remove(this);

        internal void PrintText(string previous, string text)
        {
            if (previous != text && isActiveAndEnabled)
                Console.WriteLine($"[text] {name}: {text}");
        }
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class RawImage : Graphic
    {
        public Texture texture;
    }

    public class Text : Graphic
    {
        private string _text = "";

        public virtual string text
        {
            get => _text;
            set
            {
                string previous = _text;
                _text = value ?? "";
                PrintText(previous, _text);
            }
        }
    }
}
