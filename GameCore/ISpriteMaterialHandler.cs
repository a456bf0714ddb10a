/*
 * Reads and writes material properties keyed by integer property ID, covering colors, floats,
 * vectors and arrays of vectors and floats. HasProperty lets a caller test an ID before getting or
 * setting it.
 */
using UnityEngine;

namespace GameCore
{
    public interface ISpriteMaterialHandler
    {
        Color GetColor(int id);
        void SetColor(int id, Color color);
        float GetFloat(int id);
        void SetFloat(int id, float value);
        Vector4 GetVector(int id);
        void SetVector(int id, Vector4 value);
        Vector4[] GetVectorArray(int id);
        void SetVectorArray(int id, Vector4[] value);
        float[] GetFloatArray(int id);
        void SetFloatArray(int id, float[] value);
        bool HasProperty(int id);
    }
}
