/*
 * Reads attributes from enum members by looking up the value's name as a field of its enum type;
 * GetDescription and HasAttribute are built on GetAttribute.
 */
using System;
using System.Reflection;

namespace RemotelyOS.Basic.Utils
{
    public static class EnumHelper
    {
        public static TAttribute GetAttribute<TAttribute>(this Enum @enum)
            where TAttribute : Attribute
        {
            var type = @enum.GetType();
            var fieldInfo = type.GetField(@enum.ToString());
            // Undefined values such as (MyEnum)42, or combined flags such as "A, B", match no
            // field and give null.
            if (fieldInfo == null) return default;

            var attribute = fieldInfo.GetCustomAttribute<TAttribute>();
            return attribute;
        }

        public static String GetDescription(this Enum @enum)
        {
            var desc = @enum.GetAttribute<System.ComponentModel.DescriptionAttribute>();
            // Without a Description, the ToString text is returned, which is the numeric text for
            // undefined values.
            return desc?.Description ?? @enum.ToString();
        }

        public static Boolean HasAttribute<TAttribute>(this Enum @enum)
            where TAttribute : Attribute
        {
            return @enum.GetAttribute<TAttribute>() != null;
        }
    }
}
