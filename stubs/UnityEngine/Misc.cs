// Stand-in for the rest of the Unity engine that the plug-in touches: attributes, renderers,
// materials, sprites, the animator, UI texts and images, TextMeshPro texts and UnityEvents. They
// keep the values set on them and nothing more.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public abstract class PropertyAttribute : Attribute { }

    public sealed class HeaderAttribute : PropertyAttribute
    {
        public readonly string header;
        public HeaderAttribute(string header) => this.header = header;
    }

    public sealed class TooltipAttribute : PropertyAttribute
    {
        public readonly string tooltip;
        public TooltipAttribute(string tooltip) => this.tooltip = tooltip;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string menuName { get; set; }
    }

    public class Sprite : Object
    {
    }

    public class Material : Object
    {
        private readonly Dictionary<string, Vector2> m_offsets = new Dictionary<string, Vector2>();
        public void SetTextureOffset(string name, Vector2 value) => m_offsets[name] = value;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material material = new Material();
    }

    public class LineRenderer : Renderer
    {
        public bool useWorldSpace;
        public float widthMultiplier = 1f;
        private Vector3[] m_positions = new Vector3[0];

        public int positionCount
        {
            get => m_positions.Length;
            set => Array.Resize(ref m_positions, value);
        }

        /// <summary>
        /// Unlike Unity's SetPositions, which returns nothing, this returns how many positions were
        /// copied. Entries past positionCount are dropped, and slots beyond the given array keep
        /// their old values.
        /// </summary>
        public int SetPositions(Vector3[] positions)
        {
            int count = Math.Min(positions.Length, m_positions.Length);
            Array.Copy(positions, m_positions, count);
            return count;
        }

        public Vector3 GetPosition(int index) => m_positions[index];
    }

    public class Animator : Behaviour
    {
        private readonly Dictionary<string, object> m_parameters = new Dictionary<string, object>();
        public void SetBool(string name, bool value) => m_parameters[name] = value;
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string oldName) => this.oldName = oldName;
        public string oldName { get; }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public float fillAmount = 1f;
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.UI.Graphic
    {
        public string text = "";
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
