// Stand-in for GoKit's GoTweenUtils: ease equations (Penner style, normalized) and delegates for named members.
using System;
using System.Linq.Expressions;
using System.Reflection;
using UnityEngine;

public static class GoTweenUtils
{
    const float BackOvershoot = 1.70158f;
    const float ElasticPeriod = 0.3f;

    internal static float ease(GoEaseType type, float t)
    {
        const float halfPi = (float)(Math.PI / 2);
        switch (type)
        {
            case GoEaseType.SineIn: return 1f - (float)Math.Cos(t * halfPi);
            case GoEaseType.SineOut: return (float)Math.Sin(t * halfPi);
            case GoEaseType.SineInOut: return 0.5f * (1f - (float)Math.Cos(t * Math.PI));
            case GoEaseType.QuartOut: { float u = 1f - t; return 1f - u * u * u * u; }
            case GoEaseType.ExpoIn: return t <= 0f ? 0f : (float)Math.Pow(2, 10 * (t - 1));
            case GoEaseType.ExpoOut: return t >= 1f ? 1f : 1f - (float)Math.Pow(2, -10 * t);
            case GoEaseType.CircIn: return 1f - (float)Math.Sqrt(Math.Max(0f, 1f - t * t));
            case GoEaseType.CircOut: { float u = t - 1f; return (float)Math.Sqrt(Math.Max(0f, 1f - u * u)); }
            case GoEaseType.BackIn: return t * t * ((BackOvershoot + 1f) * t - BackOvershoot);
            case GoEaseType.BackOut: { float u = t - 1f; return u * u * ((BackOvershoot + 1f) * u + BackOvershoot) + 1f; }
            case GoEaseType.ElasticOut:
                if (t <= 0f || t >= 1f) return t <= 0f ? 0f : 1f;
                return (float)(Math.Pow(2, -10 * t) * Math.Sin((t - ElasticPeriod / 4f) * 2 * Math.PI / ElasticPeriod)) + 1f;
            case GoEaseType.Punch:
                if (t <= 0f || t >= 1f) return 0f;
                return (float)(Math.Pow(2, -10 * t) * Math.Sin(t * 2 * Math.PI / ElasticPeriod));
            // Ease types with no case here, such as QuadIn or CubicOut, run linearly in this stub,
            // while GoKit gives each type its own equation.
            default: return t;
        }
    }

    public static Func<float, float, float, float, float> easeFunctionForType(GoEaseType easeType)
    {
        return (t, b, c, d) => b + c * ease(easeType, d > 0f ? t / d : 1f);
    }

    internal static Color add(Color a, Color b) { return new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a); }

    internal static Color lerp(Color a, Color b, float t)
    {
        return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
    }

    internal static bool findMember(Type type, string name, out PropertyInfo property, out FieldInfo field)
    {
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        for (; type != null; type = type.BaseType)
        {
            property = type.GetProperty(name, flags);
            if (property != null && property.CanRead && property.CanWrite && property.GetIndexParameters().Length == 0) { field = null; return true; }
            field = type.GetField(name, flags);
            if (field != null) { property = null; return true; }
        }
        property = null;
        field = null;
        return false;
    }

    static MemberExpression memberAccess(object target, string propertyName, out Type memberType)
    {
        PropertyInfo property;
        FieldInfo field;
        memberType = null;
        if (target == null || !findMember(target.GetType(), propertyName, out property, out field)) return null;
        memberType = property != null ? property.PropertyType : field.FieldType;
        return Expression.MakeMemberAccess(Expression.Constant(target, target.GetType()), (MemberInfo)property ?? field);
    }

    /// <summary>
    /// This lookup also finds fields and non-public members, and any failure gives null. GoKit
    /// looks up a public property only.
    /// </summary>
    public static T getterForProperty<T>(object targetObject, string propertyName)
    {
        try
        {
            Type memberType;
            var member = memberAccess(targetObject, propertyName, out memberType);
            if (member == null) return default(T);
            var returnType = typeof(T).GetMethod("Invoke").ReturnType;
            return Expression.Lambda<T>(Expression.Convert(member, returnType)).Compile();
        }
        catch (Exception)
        {
            return default(T);
        }
    }

    public static T setterForProperty<T>(object targetObject, string propertyName)
    {
        try
        {
            Type memberType;
            var member = memberAccess(targetObject, propertyName, out memberType);
            if (member == null) return default(T);
            var value = Expression.Parameter(typeof(T).GetMethod("Invoke").GetParameters()[0].ParameterType, "value");
            return Expression.Lambda<T>(Expression.Assign(member, Expression.Convert(value, memberType)), value).Compile();
        }
        catch (Exception)
        {
            return default(T);
        }
    }
}
