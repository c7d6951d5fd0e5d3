/*
 * Describes one animated property of a Unity object (its kind, target, property name, target
 * value, duration, delay and easing) and gives tweens one uniform way to read and write that
 * property. SetDefault picks a nested wrapper by animation type. Each wrapper turns the property
 * into a getter/setter pair, either through GoTweenUtils reflection or through Material get/set
 * calls by shader property name. SetDefault then records the current value as the default used for
 * resets. VectorValue, ColorValue and IntValue forward to whichever wrapper exists, so when
 * IsWrappedTarget is true a tween can animate them on this object instead of on the target. Until
 * SetDefault has run no wrapper exists, so these properties return zero, white or 0 and ignore
 * writes.
 */
using System;
using UnityEngine;

[Serializable] // Class must be serializable for configurations to be written to file.
public class GoAnimationConfiguration
{
    public GoAnimationType _animationType; // Animation type of this configuration.

    public Vector4 _vector; // Vector2/3 defining target position/scale/rotation/local position.

    public int _int; // If target property is an int, the target value will be written here.

    public float _delay; // Delay before animation starts in seconds.

    public bool _scaledLocalPosition; // Will local coordintes be scaled by preset Local Position Scale

    public string _propertyName; // Name of the property to be animated.

    public Color _color = Color.white; // Target Color of the animation.

    public float _duration = 0.3f; // Duration of the animation in seconds.

    public UnityEngine.Object _propertyTarget; // Target object of the animation.

    public GoEaseType _easeType; // GoEaseType defining the curvature of the animation.

    [NonSerialized] // These variables are set at runtime, and are not serialized.
    public int _defaultInt; // Default int value
    [NonSerialized]
    public Color _defaultColor; // Default Color value
    [NonSerialized]
    public Vector4 _defaultData; // Default vector or float value

    /// <summary>
    /// Shared by the float, Vector2, Vector3, Vector4 and Euler-angle wrappers, which all pack
    /// their value into a Vector4: a float sits in x, and a Vector2 leaves z and w at zero.
    /// </summary>
    IVectorPropertyWrapper _vectorPropertyWrapper;

    IColorPropertyWrapper _colorPropertyWrapper;

    IIntPropertyWrapper _intPropertyWrapper;

    // Indicates if the Property Target of the animation is wrapped.
    public bool IsWrappedTarget
    {
        // True for the alpha and Euler-angle types, whose wrappers alter values on the way in or
        // out, and for any Material target, whose values are reached through shader get/set calls.
        // The collection's int, color, float and Vector3 builders then tween VectorValue,
        // ColorValue or IntValue on this object rather than the named property on the target.
        get
        {
            return _animationType == GoAnimationType.ColorAlphaProperty || _animationType == GoAnimationType.EulerAngles 
				|| _animationType == GoAnimationType.LocalEulerAngles || _animationType == GoAnimationType.Vector3RotationProperty
				|| _propertyTarget is UnityEngine.Material;
        }
    }

    // Value of the Vector Property.
    public Vector4 VectorValue
    {
        get
        {
            // Before SetDefault, or for a type that uses another kind of wrapper, reads fall back
            // to a fixed value and writes are dropped; ColorValue and IntValue follow the same
            // pattern.
            return _vectorPropertyWrapper != null ? _vectorPropertyWrapper.Value : Vector4.zero;
        }
        set
        {
            if (_vectorPropertyWrapper != null)
                _vectorPropertyWrapper.Value = value;
        }
    }

    // Value of the Color Property.
    public Color ColorValue
    {
        get
        {
            return _colorPropertyWrapper != null ? _colorPropertyWrapper.Value : Color.white;
        }
        set
        {
            if (_colorPropertyWrapper != null)
                _colorPropertyWrapper.Value = value;
        }
    }

    // Value of the Int Property.
    public int IntValue
    {
        get
        {
            return _intPropertyWrapper != null ? _intPropertyWrapper.Value : 0;
        }
        set
        {
            if (_intPropertyWrapper != null)
                _intPropertyWrapper.Value = value;
        }
    }

    // This method is called when the GoAnimator script will trigger the animation for this configuration.
    // All required data will be set here using the wrapper classes defined below.
    public void SetDefault()
    {
        // At most one of the three wrapper fields is assigned per type, and a type not listed here
        // assigns none.
        switch (_animationType) // Depending on animationtype, initialize wrapper instances.
        {
            case GoAnimationType.ColorProperty:
                _colorPropertyWrapper = new ColorPropertyWrapper(_propertyTarget, _propertyName);
                break;

            case GoAnimationType.ColorAlphaProperty:
                _colorPropertyWrapper = new ColorAlphaChannelPropertyWrapper(_propertyTarget, _propertyName);
                break;

            case GoAnimationType.FloatProperty:
                _vectorPropertyWrapper = new FloatPropertyWrapper(_propertyTarget, _propertyName);
                break;

            // All three rotation types use the caching Euler wrapper, so a tween reads back the
            // angles it last wrote rather than what the target reports.
            case GoAnimationType.LocalEulerAngles:
            case GoAnimationType.EulerAngles:
            case GoAnimationType.Vector3RotationProperty:
                _vectorPropertyWrapper = new Vector3EulerAnglesPropertyWrapper(_propertyTarget, _propertyName);
                break;

            case GoAnimationType.LocalPosition:
            case GoAnimationType.LocalScale:
            case GoAnimationType.Position:
            case GoAnimationType.Vector3Property:
                _vectorPropertyWrapper = new Vector3PropertyWrapper(_propertyTarget, _propertyName);
                break;

            case GoAnimationType.Vector2Property:
                _vectorPropertyWrapper = new Vector2PropertyWrapper(_propertyTarget, _propertyName);
                break;

            case GoAnimationType.Vector4Property:
                _vectorPropertyWrapper = new Vector4PropertyWrapper(_propertyTarget, _propertyName);
                break;
            case GoAnimationType.IntProperty:
                _intPropertyWrapper = new IntPropertyWrapper(_propertyTarget, _propertyName);
                break;
        }

        // Write default data for reset purposes.
        if (_vectorPropertyWrapper != null)
            _defaultData = _vectorPropertyWrapper.Value;

        // Defaults capture the target's state at the moment of the call, so calling SetDefault
        // again while a target sits in an animated state makes that state the new default.
        if (_intPropertyWrapper != null)
            _defaultInt = _intPropertyWrapper.Value;

        if (_colorPropertyWrapper != null)
            _defaultColor = _colorPropertyWrapper.Value;
    }

    // Class wrappers providing access to differently typed property targets and properties.
    abstract class AbstractPropertyWrapper<T>
    {
        protected UnityEngine.Object _target;

        protected string _propertyName;

        protected Func<T> _getter;

        protected Action<T> _setter;

        /// <summary>
        /// The base constructor calls the virtual SetGetterAndSetters before any derived
        /// constructor body runs, so overrides can use only their parameters and base fields.
        /// Vector3EulerAnglesPropertyWrapper relies on the delegates being ready by the time its
        /// own constructor reads _getter.
        /// </summary>
        public AbstractPropertyWrapper(UnityEngine.Object target, string propertyName)
        {
            _target = target;
            _propertyName = propertyName;
            SetGetterAndSetters(_target, _propertyName);
        }

        /// <summary>
        /// Reflection path: GoTweenUtils supplies typed delegates bound to the named property. A
        /// missing getter or setter is logged and left null, and any later Value access that
        /// invokes it throws.
        /// </summary>
        protected virtual void SetGetterAndSetters(UnityEngine.Object target, string propertyName)
        {
            _getter = GoTweenUtils.getterForProperty<Func<T>>(target, propertyName);
            _setter = GoTweenUtils.setterForProperty<Action<T>>(target, propertyName);

            if (_getter == null)
            {
                Debug.LogError(string.Format("Unable to get Get method for property {0} of type {1} on component {2} ({3})", propertyName, typeof(T).Name, target.name, target.GetType().Name));
            }
            if (_setter == null)
            {
                Debug.LogError(string.Format("Unable to get Set method for property {0} of type {1} on component {2} ({3})", propertyName, typeof(T).Name, target.name, target.GetType().Name));
            }
        }
    }

    class IntPropertyWrapper : AbstractPropertyWrapper<int>, IIntPropertyWrapper
    {
        public IntPropertyWrapper(UnityEngine.Object target, string propertyName) : base(target, propertyName)
        {
        }

        public virtual int Value
        {
            get
            {
                return _getter();
            }
            set
            {
                _setter(value);
            }
        }

        /// <summary>
        /// A Material exposes shader values by name rather than as C# properties, so a Material
        /// target goes through GetInt/SetInt; every other target takes the reflection path. The
        /// float wrapper below does the same with GetFloat/SetFloat.
        /// </summary>
        protected override void SetGetterAndSetters(UnityEngine.Object target, string propertyName)
        {
            Material targetMaterial = target as Material;
            bool isMaterialTarget = targetMaterial != null;
            if (isMaterialTarget)
            {
                _setter = (value) => targetMaterial.SetInt(propertyName, value);
                _getter = () => targetMaterial.GetInt(propertyName);
            }
            else
            {
                base.SetGetterAndSetters(target, propertyName);
            }
        }
    }

    abstract class AbstractVectorPropertyWrapper<T> : AbstractPropertyWrapper<T>, IVectorPropertyWrapper
    {
        public AbstractVectorPropertyWrapper(UnityEngine.Object target, string propertyName) : base(target, propertyName)
        {
        }

        /// <summary>
        /// Lets float and vector wrappers of different element types all serve as
        /// IVectorPropertyWrapper by converting to and from Vector4.
        /// </summary>
        public abstract Vector4 Value { get; set; }
    }

    class FloatPropertyWrapper : AbstractVectorPropertyWrapper<float>
    {
        public FloatPropertyWrapper(UnityEngine.Object target, string propertyName) : base(target, propertyName)
        {
        }

        public override Vector4 Value
        {
            get
            {
                // Example: a float of 0.5 reads as (0.5, 0, 0, 0). On write only x is used, so y,
                // z and w of a tweened Vector4 are dropped.
                return new Vector4(_getter(), 0, 0, 0);
            }

            set
            {
                _setter((float)value.x);
            }
        }

        protected override void SetGetterAndSetters(UnityEngine.Object target, string propertyName)
        {
            Material targetMaterial = target as Material;
            bool isMaterialTarget = targetMaterial != null;
            if (isMaterialTarget)
            {
                _setter = (value) => targetMaterial.SetFloat(propertyName, value);
                _getter = () => targetMaterial.GetFloat(propertyName);
            }
            else
            {
                base.SetGetterAndSetters(target, propertyName);
            }
        }
    }

    class Vector2PropertyWrapper : AbstractVectorPropertyWrapper<Vector2>
    {
        public Vector2PropertyWrapper(UnityEngine.Object target, string propertyName) : base(target, propertyName)
        {
        }

        public override Vector4 Value
        {
            get
            {
                // Relies on Unity's implicit Vector2/Vector4 conversions: reading fills z and w
                // with zero, and writing drops them. The Vector3 wrapper does the same with w.
                return _getter();
            }

            set
            {
                _setter(value);
            }
        }
    }

    class Vector3PropertyWrapper : AbstractVectorPropertyWrapper<Vector3>
    {
        public Vector3PropertyWrapper(UnityEngine.Object target, string propertyName) : base(target, propertyName)
        {
        }

        public override Vector4 Value
        {
            get
            {
                return _getter();
            }

            set
            {
                _setter(value);
            }
        }
    }

    class Vector4PropertyWrapper : AbstractVectorPropertyWrapper<Vector4>
    {
        public Vector4PropertyWrapper(UnityEngine.Object target, string propertyName) : base(target, propertyName)
        {
        }

        public override Vector4 Value
        {
            get
            {
                return _getter();
            }

            set
            {
                _setter(value);
            }
        }
    }

    /// <summary>
    /// Keeps its own copy of the last angles, seeded from the target in the constructor. Reads
    /// return this copy instead of calling the getter, so a tweened value such as 370 or -30
    /// degrees reads back unchanged. Changes made to the target by anything other than this wrapper
    /// are not seen by reads.
    /// </summary>
    class Vector3EulerAnglesPropertyWrapper : Vector3PropertyWrapper
    {
        Vector3 _value;

        public Vector3EulerAnglesPropertyWrapper(UnityEngine.Object target, string propertyName) : base(target, propertyName)
        {
            _value = _getter();
        }

        public override Vector4 Value
        {
            get
            {
                return _value;
            }

            set
            {
                _setter(value);
                // The write goes to the target first and then to the cache, so the cache always
                // holds the last value passed to the target.
                _value = value;
            }
        }
    }

    abstract class AbstractColorPropertyWrapper<T> : AbstractPropertyWrapper<T>, IColorPropertyWrapper
    {
        public AbstractColorPropertyWrapper(UnityEngine.Object target, string propertyName) : base(target, propertyName)
        {
        }

        public abstract Color Value { get; set; }
    }

    class ColorPropertyWrapper : AbstractColorPropertyWrapper<Color>
    {
        public ColorPropertyWrapper(UnityEngine.Object target, string propertyName) : base(target, propertyName)
        {
        }

        public override Color Value
        {
            get
            {
                return _getter();
            }

            set
            {
                _setter(value);
            }
        }

        protected override void SetGetterAndSetters(UnityEngine.Object target, string propertyName)
        {
            Material targetMaterial = target as Material;
            // On a Material the name "color" goes through reflection to the Material's own color
            // property; any other name is treated as a shader color property.
            bool isMaterialTarget = targetMaterial != null && propertyName != "color";
            if (isMaterialTarget)
            {
                _setter = (color) => targetMaterial.SetColor(propertyName, color);
                _getter = () => targetMaterial.GetColor(propertyName);
            }
            else
            {
                base.SetGetterAndSetters(target, propertyName);
            }
        }
    }

    /// <summary>
    /// Writes change only the alpha of the current color. With the target at (1, 0, 0, 1) and a
    /// tweened value of (0, 1, 0, 0.5), the target becomes (1, 0, 0, 0.5). Reads return the full
    /// current color.
    /// </summary>
    class ColorAlphaChannelPropertyWrapper : ColorPropertyWrapper
    {
        public ColorAlphaChannelPropertyWrapper(UnityEngine.Object target, string propertyName) : base(target, propertyName)
        {
        }

        public override Color Value
        {
            get
            {
                return _getter();
            }

            set
            {
                Color currentValue = _getter();
                currentValue.a = value.a; 
                _setter(currentValue);
            }
        }

        protected override void SetGetterAndSetters(UnityEngine.Object target, string propertyName)
        {
            Material targetMaterial = target as Material;
            bool isMaterialTarget = targetMaterial != null && propertyName != "color";
            if (isMaterialTarget)
            {
                // The material setter does the alpha merge itself and reads the _getter field only
                // when invoked, so assigning _getter on the next line is early enough. The Value
                // setter merges as well, which leaves the result the same.
                _setter = (color) =>
                {
                    Color currentValue = _getter();
                    currentValue.a = color.a;
                    targetMaterial.SetColor(propertyName, currentValue);
                };
                _getter = () => targetMaterial.GetColor(propertyName);
            }
            else
            {
                base.SetGetterAndSetters(target, propertyName);
            }
        }
    }

    /// <summary>
    /// These interfaces let the class keep any wrapper of one kind in a single field, whatever its
    /// underlying property type.
    /// </summary>
    interface IColorPropertyWrapper
    {
        Color Value
        {
            get;
            set;
        }
    }

    interface IIntPropertyWrapper
    {
        int Value
        {
            get;
            set;
        }
    }

    interface IVectorPropertyWrapper
    {
        Vector4 Value
        {
            get;
            set;
        }
    }
}
