using System;
using System.Collections.Generic;
using UnityEngine;
using System.Runtime.CompilerServices;
using CollectionsExtension = GameCore.CollectionsExtension;


namespace GameCore
{

    public static class SpriteMaterialHandlerUtil
    {
        /// <summary>
        /// Registers a property with no meaningful initial value. initialValue is default(T) and
        /// allowCheckInitial is false, so IsInitialMaterial ignores it, while ResetMaterial still
        /// calls the setter with default(T), which is null for the array properties.
        /// </summary>
        private static PropInfo<T> AddPropInfo<T>(Func<ISpriteMaterialHandler, T> getter, Action<ISpriteMaterialHandler, T> setter)
        {
            return AddPropInfo(getter, setter, default, false);
        }

        /// <summary>
        /// Registers a property that takes part in IsInitialMaterial, compared against the given
        /// initialValue.
        /// </summary>
        private static PropInfo<T> AddPropInfo<T>(Func<ISpriteMaterialHandler, T> getter, Action<ISpriteMaterialHandler, T> setter, T initialValue)
        {
            return AddPropInfo(getter, setter, initialValue, true);
        }

        /// <summary>
        /// Builds the descriptor and appends it to propInfos; every overload funnels here, so each
        /// prop_ field registers exactly once, as its static initializer runs.
        /// </summary>
        private static PropInfo<T> AddPropInfo<T>(Func<ISpriteMaterialHandler, T> getter, Action<ISpriteMaterialHandler, T> setter, T initialValue, bool allowCheckInitial)
        {
            var ret = new PropInfo<T>
            {
                getter = getter,
                setter = setter,
                initialValue = initialValue,
                allowCheckInitial = allowCheckInitial
            };
            // Duplicates are not checked: registering the same getter twice adds two entries, and
            // both are then reset and checked.
            propInfos.Add(ret);
            return ret;
        }

        /// <summary>
        /// Filled by the prop_ field initializers below. Static initializers run top to bottom, so
        /// this list must stay declared above every prop_ field or AddPropInfo would find it null.
        /// Being public and mutable, anything added later also joins ResetMaterial and
        /// IsInitialMaterial.
        /// </summary>
        public static List<PropInfoBase> propInfos = new();
        
        // https://docs.unity3d.com/ScriptReference/Rendering.CommandBuffer.SetGlobalVector.html
        // https://docs.unity3d.com/ScriptReference/MaterialPropertyBlock.SetVectorArray.html
        // https://docs.unity3d.com/ScriptReference/MaterialPropertyBlock.SetFloatArray.html

        public static Color GetColor(this ISpriteMaterialHandler s)
            => s._GetColor(id_Color);
        public static void SetColor(this ISpriteMaterialHandler s, Color v)
            => s._SetColor(id_Color, v);
        /// <summary>
        /// PropToID receives "id_Color" as the caller member name and strips the leading "id",
        /// giving the shader property "_Color"; renaming an id_ field therefore renames the shader
        /// property it targets.
        /// </summary>
        public static int id_Color = PropToID();
        /// <summary>
        /// Uses the four-argument overload with false, so Reset restores white but
        /// IsInitialMaterial never compares this color.
        /// </summary>
        private static PropInfo<Color> prop_Color = AddPropInfo(GetColor, SetColor, Color.white, false);
        public static Color GetEmissionColor(this ISpriteMaterialHandler s)
            => s._GetColor(id_EmissionColor);
        public static void SetEmissionColor(this ISpriteMaterialHandler s, Color v)
            => s._SetColor(id_EmissionColor, v);
        public static int id_EmissionColor = PropToID();
        private static PropInfo<Color> prop_EmissionColor = AddPropInfo(GetEmissionColor, SetEmissionColor, default(Color));
        public static float GetShakeIntensity(this ISpriteMaterialHandler s)
            => s._GetFloat(id_ShakeIntensity);
        public static void SetShakeIntensity(this ISpriteMaterialHandler s, float v)
            => s._SetFloat(id_ShakeIntensity, v);
        public static int id_ShakeIntensity = PropToID();
        private static PropInfo<float> prop_ShakeIntensity = AddPropInfo(GetShakeIntensity, SetShakeIntensity, 0);
        public static Color GetFlickerColor(this ISpriteMaterialHandler s)
            => s._GetColor(id_FlickerColor);
        public static void SetFlickerColor(this ISpriteMaterialHandler s, Color v)
            => s._SetColor(id_FlickerColor, v);
        public static int id_FlickerColor = PropToID();
        private static PropInfo<Color> prop_FlickerColor = AddPropInfo(GetFlickerColor, SetFlickerColor, default(Color));
        public static float GetFlickerInterval(this ISpriteMaterialHandler s)
            => s._GetFloat(id_FlickerInterval);
        public static void SetFlickerInterval(this ISpriteMaterialHandler s, float v)
            => s._SetFloat(id_FlickerInterval, v);
        public static int id_FlickerInterval = PropToID();
        private static PropInfo<float> prop_FlickerInterval = AddPropInfo(GetFlickerInterval, SetFlickerInterval, 0f);
        /// <summary>
        /// The mode is stored as a float, and the cast to int truncates, so a stored 1.7 reads back
        /// as mode 1.
        /// </summary>
        public static SpriteMaterialFlickerMode GetFlickerMode(this ISpriteMaterialHandler s)
            => (SpriteMaterialFlickerMode)(int)s._GetFloat(id_FlickerMode);
        /// <summary>
        /// The enum is written as its integer value converted to float, which GetFlickerMode turns
        /// back through int.
        /// </summary>
        public static void SetFlickerMode(this ISpriteMaterialHandler s, SpriteMaterialFlickerMode v)
            => s._SetFloat(id_FlickerMode, (int)v);
        public static int id_FlickerMode = PropToID();
        private static PropInfo<SpriteMaterialFlickerMode> prop_FlickerMode = AddPropInfo(GetFlickerMode, SetFlickerMode, SpriteMaterialFlickerMode.EmissionColor);
        public static float GetGrayscale(this ISpriteMaterialHandler s)
            => s._GetFloat(id_Grayscale);
        public static void SetGrayscale(this ISpriteMaterialHandler s, float v)
            => s._SetFloat(id_Grayscale, v);
        public static int id_Grayscale = PropToID();
        private static PropInfo<float> prop_Grayscale = AddPropInfo(GetGrayscale, SetGrayscale, 0);
        public static float GetFillAmount(this ISpriteMaterialHandler s)
            => s._GetFloat(id_FillAmount);
        public static void SetFillAmount(this ISpriteMaterialHandler s, float v)
            => s._SetFloat(id_FillAmount, v);
        public static int id_FillAmount = PropToID();
        /// <summary>
        /// Initial value is 1f, while a handler lacking this property reads back 0 through
        /// _GetFloat, so IsInitialMaterial reports such a handler as not initial.
        /// </summary>
        private static PropInfo<float> prop_FillAmount = AddPropInfo(GetFillAmount, SetFillAmount, 1f);
        public static float GetPixelateScale(this ISpriteMaterialHandler s)
            => s._GetFloat(id_PixelateScale);
        public static void SetPixelateScale(this ISpriteMaterialHandler s, float v)
            => s._SetFloat(id_PixelateScale, v);
        public static int id_PixelateScale = PropToID();
        private static PropInfo<float> prop_PixelateScale = AddPropInfo(GetPixelateScale, SetPixelateScale, 1f);
        // OutlineColor 目前只支持1个单颜色
        public static Color GetOutlineColor(this ISpriteMaterialHandler s)
            => s.GetOutlineColors()?.Elem(0) ?? default;
        /// <summary>
        /// Writes the color into slot 0 of the shared buffer_colors and pushes the whole
        /// eight-element array. The count is 1 when alpha is above 0, so alpha 0.5 enables one
        /// outline color and alpha 0 sets the count to 0. GetOutlineColor reads back the first
        /// element, returning default when the handler has no array property.
        /// </summary>
        public static void SetOutlineColor(this ISpriteMaterialHandler s, Color v)
        {
            buffer_colors[0] = v;
            s.SetOutlineColors(buffer_colors);
            s.SetOutlineColorCount(v.a > 0 ? 1 : 0);
        }
        public static Vector4[] GetOutlineColors(this ISpriteMaterialHandler s)
            => s._GetVectorArray(id_OutlineColors);
        public static void SetOutlineColors(this ISpriteMaterialHandler s, Vector4[] v)
            => s._SetVectorArray(id_OutlineColors, v);
        public static int id_OutlineColors = PropToID();
        /// <summary>
        /// Registered without an initial value, so Reset passes null here and IsInitialMaterial
        /// skips it; of the outline properties only OutlineColorCount and OutlineWidth are
        /// compared.
        /// </summary>
        private static PropInfo<Vector4[]> prop_OutlineColors = AddPropInfo(GetOutlineColors, SetOutlineColors);
        public static float GetOutlineColorCount(this ISpriteMaterialHandler s)
            => s._GetFloat(id_OutlineColorCount);
        public static void SetOutlineColorCount(this ISpriteMaterialHandler s, float v)
            => s._SetFloat(id_OutlineColorCount, v);
        public static int id_OutlineColorCount = PropToID();
        private static PropInfo<float> prop_OutlineColorCount = AddPropInfo(GetOutlineColorCount, SetOutlineColorCount, 0f);
        public static float GetOutlineWidth(this ISpriteMaterialHandler s)
            => s._GetFloat(id_OutlineWidth);
        public static void SetOutlineWidth(this ISpriteMaterialHandler s, float v)
            => s._SetFloat(id_OutlineWidth, v);
        public static int id_OutlineWidth = PropToID();
        private static PropInfo<float> prop_OutlineWidth = AddPropInfo(GetOutlineWidth, SetOutlineWidth, 0f);
        // BackFlameColor 目前只支持1个单颜色
        public static Color GetBackFlameColor(this ISpriteMaterialHandler s)
            => s.GetBackFlameColors()?.Elem(0) ?? default;
        /// <summary>
        /// Same scheme as SetOutlineColor, and it writes slot 0 of the same buffer_colors array
        /// before pushing it.
        /// </summary>
        public static void SetBackFlameColor(this ISpriteMaterialHandler s, Color v)
        {
            buffer_colors[0] = v;
            s.SetBackFlameColors(buffer_colors);
            s.SetBackFlameColorCount(v.a > 0 ? 1 : 0);
        }
        public static Vector4[] GetBackFlameColors(this ISpriteMaterialHandler s)
            => s._GetVectorArray(id_BackFlameColors);
        public static void SetBackFlameColors(this ISpriteMaterialHandler s, Vector4[] v)
            => s._SetVectorArray(id_BackFlameColors, v);
        public static int id_BackFlameColors = PropToID();
        private static PropInfo<Vector4[]> prop_BackFlameColors = AddPropInfo(GetBackFlameColors, SetBackFlameColors);
        public static float GetBackFlameColorCount(this ISpriteMaterialHandler s)
            => s._GetFloat(id_BackFlameColorCount);
        public static void SetBackFlameColorCount(this ISpriteMaterialHandler s, float v)
            => s._SetFloat(id_BackFlameColorCount, v);
        public static int id_BackFlameColorCount = PropToID();
        private static PropInfo<float> prop_BackFlameColorCount = AddPropInfo(GetBackFlameColorCount, SetBackFlameColorCount, 0f);
        public static Vector4[] GetBuffColors(this ISpriteMaterialHandler s)
            => s._GetVectorArray(id_BuffColors);
        public static void SetBuffColors(this ISpriteMaterialHandler s, Vector4[] v)
            => s._SetVectorArray(id_BuffColors, v);
        public static int id_BuffColors = PropToID();
        private static PropInfo<Vector4[]> prop_BuffColors = AddPropInfo(GetBuffColors, SetBuffColors);
        public static float GetBuffColorCount(this ISpriteMaterialHandler s)
            => s._GetFloat(id_BuffColorCount);
        public static void SetBuffColorCount(this ISpriteMaterialHandler s, float v)
            => s._SetFloat(id_BuffColorCount, v);
        public static int id_BuffColorCount = PropToID();
        private static PropInfo<float> prop_BuffColorCount = AddPropInfo(GetBuffColorCount, SetBuffColorCount, 0f);
        public static float GetBrightness(this ISpriteMaterialHandler s)
            => s._GetFloat(id_Brightness);
        public static void SetBrightness(this ISpriteMaterialHandler s, float v)
            => s._SetFloat(id_Brightness, v);
        public static int id_Brightness = PropToID();
        private static PropInfo<float> prop_Brightness = AddPropInfo(GetBrightness, SetBrightness, 1f);
        public static Color GetFogColor(this ISpriteMaterialHandler s)
            => s._GetColor(id_FogColor);
        public static void SetFogColor(this ISpriteMaterialHandler s, Color v)
            => s._SetColor(id_FogColor, v);
        public static int id_FogColor = PropToID();
        private static PropInfo<Color> prop_FogColor = AddPropInfo(GetFogColor, SetFogColor, default(Color));
        public static float GetIdolumIntensity(this ISpriteMaterialHandler s)
            => s._GetFloat(id_IdolumIntensity);
        public static void SetIdolumIntensity(this ISpriteMaterialHandler s, float v)
            => s._SetFloat(id_IdolumIntensity, v);
        public static int id_IdolumIntensity = PropToID();
        private static PropInfo<float> prop_IdolumIntensity = AddPropInfo(GetIdolumIntensity, SetIdolumIntensity, 0f);

        /// <summary>
        /// These two ids have no PropInfo, so ResetMaterial and IsInitialMaterial leave them
        /// untouched.
        /// </summary>
        public static int id_SpriteRect = PropToID();
        public static int id_SpritePivot = PropToID();

        /// <summary>
        /// Each _Get* helper checks HasProperty and returns default (zero, or null for arrays) for
        /// a missing property; the _Set* helpers call through without that check.
        /// </summary>
        private static Color _GetColor(this ISpriteMaterialHandler s, int id)
        {
            if (!s.HasProperty(id)) return default;
            return s.GetColor(id);
        }

        private static void _SetColor(this ISpriteMaterialHandler s, int id, Color v)
        {
            s.SetColor(id, v);
        }

        private static float _GetFloat(this ISpriteMaterialHandler s, int id)
        {
            if (!s.HasProperty(id)) return default;
            return s.GetFloat(id);
        }

        private static void _SetFloat(this ISpriteMaterialHandler s, int id, float v)
        {
            s.SetFloat(id, v);
        }

        private static Vector4 _GetVector(this ISpriteMaterialHandler s, int id)
        {
            if (!s.HasProperty(id)) return default;
            return s.GetVector(id);
        }

        private static void _SetVector(this ISpriteMaterialHandler s, int id, Vector4 v)
        {
            s.SetVector(id, v);
        }

        /// <summary>
        /// A null here reaches GetOutlineColor and GetBackFlameColor, whose ?. and ?? turn it into
        /// default(Color).
        /// </summary>
        private static Vector4[] _GetVectorArray(this ISpriteMaterialHandler s, int id)
        {
            if (!s.HasProperty(id)) return null;
            return s.GetVectorArray(id);
        }

        private static void _SetVectorArray(this ISpriteMaterialHandler s, int id, Vector4[] v)
        {
            s.SetVectorArray(id, v);
        }

        private static float[] _GetFloatArray(this ISpriteMaterialHandler s, int id)
        {
            if (!s.HasProperty(id)) return null;
            return s.GetFloatArray(id);
        }

        private static void _SetFloatArray(this ISpriteMaterialHandler s, int id, float[] v)
        {
            s.SetFloatArray(id, v);
        }

        /// <summary>
        /// Calls every registered setter with its initial value in registration order, including
        /// properties that IsInitialMaterial does not compare.
        /// </summary>
        public static void ResetMaterial(this ISpriteMaterialHandler s)
        {
            foreach (var p in propInfos)
            {
                p.Reset(s);
            }
        }

        /// <summary>
        /// Returns false at the first compared property whose current value differs from its
        /// initial one. Entries registered with allowCheckInitial false always pass, so an empty
        /// propInfos, or one holding only such entries, yields true.
        /// </summary>
        public static bool IsInitialMaterial(this ISpriteMaterialHandler s)
        {
            foreach (var p in propInfos)
            {
                if (!p.CheckInitial(s))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Scratch array for the single-color setters; only slot 0 is written, so slots 1 to 7 stay
        /// zero. It is declared after the prop_ fields but is only read when a setter runs, after
        /// static initialization has finished.
        /// </summary>
        private static Vector4[] buffer_colors = new Vector4[8];

        /// <summary>
        /// Non-generic view of a registered property, so propInfos can hold descriptors of
        /// different value types; GetValue and GetInitialValue return boxed values.
        /// </summary>
        public abstract class PropInfoBase
        {
            public abstract object GetValue(ISpriteMaterialHandler h);
            public abstract object GetInitialValue(ISpriteMaterialHandler h);
            public abstract bool CheckInitial(ISpriteMaterialHandler h);
            public abstract void Reset(ISpriteMaterialHandler h);
        }

        /// <summary>
        /// Holds the getter and setter delegates together with the value Reset writes and
        /// CheckInitial compares.
        /// </summary>
        public class PropInfo<T> : PropInfoBase
        {
            public T initialValue;
            public Action<ISpriteMaterialHandler, T> setter;
            public Func<ISpriteMaterialHandler, T> getter;
            public bool allowCheckInitial;

            public override object GetValue(ISpriteMaterialHandler h) => getter(h);
            public override object GetInitialValue(ISpriteMaterialHandler h) => initialValue;
            /// <summary>
            /// Compares boxed values with object.Equals, so floats must match exactly: a current
            /// 0.0001f against an initial 0f fails.
            /// </summary>
            public override bool CheckInitial(ISpriteMaterialHandler h) => !allowCheckInitial || Equals(getter(h), initialValue);
            /// <summary>
            /// Reset ignores allowCheckInitial and always writes the stored initialValue.
            /// </summary>
            public override void Reset(ISpriteMaterialHandler h) => setter(h, initialValue);
        }

        /// <summary>
        /// 创建属性
        /// </summary>
        private static int PropToID([CallerMemberName] string propName = null)
        {
            // For a caller named id_Brightness this passes "_Brightness" to Shader.PropertyToID;
            // the first two characters are removed whatever they are.
            return Shader.PropertyToID(propName?.Remove(0, "id".Length));
        }
    }
}
