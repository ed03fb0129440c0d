// Stand-in for Unity's rendering, animation and UI components and its attributes. Nothing is drawn:
// each keeps what is set on it, so a caller can read what the screen would show.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Texture : Object
    {
    }

    public class Sprite : Object
    {
    }

    public class Material : Object
    {
        private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

        public Texture mainTexture;
        public Vector2 mainTextureOffset;

        /// <summary>
        /// Unity's Material has no parameterless constructor and needs a Shader or another
        /// Material.
        /// </summary>
        public Material()
        {
            color = Color.white;
        }

        public Material(Material source)
        {
            name = source.name;
            colors = new Dictionary<string, Color>(source.colors);
            mainTexture = source.mainTexture;
            mainTextureOffset = source.mainTextureOffset;
        }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

        public void SetColor(string propertyName, Color value)
        {
            colors[propertyName] = value;
        }

        public Color GetColor(string propertyName)
        {
            Color value;
            return colors.TryGetValue(propertyName, out value) ? value : Color.black;
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        [SerializeField] private Material m_Material;
        [NonSerialized] private bool instanced;

        public Material sharedMaterial { get { return m_Material; } set { m_Material = value; instanced = false; } }

        /// <summary>
        /// The renderer's own copy of its shared material, made at first use.
        /// </summary>
        public Material material
        {
            get
            {
                if (!instanced)
                    m_Material = m_Material ? new Material(m_Material) : new Material();
                instanced = true;
                return m_Material;
            }
            set
            {
                m_Material = value;
                instanced = true;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class LineRenderer : Renderer
    {
        [SerializeField] private Vector3[] m_Positions = new Vector3[0];

        public Color startColor = Color.white, endColor = Color.white;

        public int positionCount
        {
            get { return m_Positions.Length; }
            set { Array.Resize(ref m_Positions, value); }
        }

        public void SetPositions(Vector3[] positions)
        {
            Array.Copy(positions, m_Positions, Math.Min(positions.Length, m_Positions.Length));
        }
    }

    public class ParticleSystem : Component
    {
        public Color startColor = Color.white;

        public MainModule main { get { return new MainModule(this); } }

        public struct MainModule
        {
            private readonly ParticleSystem system;

            internal MainModule(ParticleSystem system)
            {
                this.system = system;
            }

            public Color startColor { get { return system.startColor; } set { system.startColor = value; } }
        }
    }

    public class Animator : Behaviour
    {
        public readonly List<string> triggers = new List<string>();

        public void SetTrigger(string name)
        {
            triggers.Add(name);
        }

        /// <summary>
        /// The body is empty here, whereas Unity's Animator.Update evaluates the animator by
        /// deltaTime.
        /// </summary>
        public void Update(float deltaTime)
        {
        }
    }

    public class GUIStyle
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        /// <summary>
        /// The bounds are dropped here, unlike Unity, which keeps them as min and max.
        /// </summary>
        public RangeAttribute(float min, float max)
        {
        }
    }

    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string menuName { get; set; }
    }

    public sealed class ExecuteInEditMode : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        /// <summary>
        /// Does nothing here, unlike Unity, which adds the required component when the script is
        /// added.
        /// </summary>
        public RequireComponent(Type requiredComponent)
        {
        }
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string oldName)
        {
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public class UnityEvent
    {
        [SerializeField] private List<UnityAction> m_Calls = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            m_Calls.Add(call);
        }

        public void RemoveListener(UnityAction call)
        {
            m_Calls.RemoveAll(c => c == call);
        }

        public void Invoke()
        {
            foreach (var call in m_Calls.ToList())
                call();
        }
    }

    [Serializable]
    public class UnityEvent<T0>
    {
        [SerializeField] private List<UnityAction<T0>> m_Calls = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call)
        {
            m_Calls.Add(call);
        }

        public void RemoveListener(UnityAction<T0> call)
        {
            m_Calls.RemoveAll(c => c == call);
        }

        public void Invoke(T0 arg0)
        {
            foreach (var call in m_Calls.ToList())
                call(arg0);
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;

        public RectTransform rectTransform { get { return transform as RectTransform; } }
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public float fillAmount = 1f;
        [SerializeField] private Material m_Material;
        private static readonly Material defaultGraphicMaterial = new Material();

        /// <summary>
        /// With none of its own set, every image shares the one default material.
        /// </summary>
        public Material material
        {
            get { return m_Material ? m_Material : defaultGraphicMaterial; }
            set { m_Material = value; }
        }
    }

    public class CanvasGroup : Component
    {
        public float alpha = 1f;
        public bool interactable = true;
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;

        /// <summary>
        /// False when it or any CanvasGroup above it is not interactable.
        /// </summary>
        public bool IsInteractable()
        {
            // Walks every ancestor, whereas Unity's Selectable stops at a CanvasGroup with
            // ignoreParentGroups set, which this stub's CanvasGroup lacks.
            for (var t = transform; !ReferenceEquals(t, null); t = t.parent)
            {
                var group = t.GetComponent<CanvasGroup>();
                if (group && !group.interactable)
                    return false;
            }
            return interactable;
        }
    }

    public class Button : Selectable
    {
        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }
    }

    public class ScrollRect : MonoBehaviour
    {
        public RectTransform content;
        /// <summary>
        /// This is a plain field here, not tied to content, whereas in Unity it is read from and
        /// moves the content's position.
        /// </summary>
        public float verticalNormalizedPosition = 1f;
    }
}
