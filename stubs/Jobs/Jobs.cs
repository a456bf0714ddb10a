// Stand-in for Unity's job system (Unity.Jobs, UnityEngine.Jobs, Unity.Collections, Unity.Burst): the job
// and array types the game declares; nothing schedules a job, and Burst compiles nothing.
using System;
using UnityEngine;

namespace Unity.Burst
{
    public class BurstCompileAttribute : Attribute
    {
    }
}

namespace Unity.Collections
{
    [AttributeUsage(AttributeTargets.Field)]
    public class ReadOnlyAttribute : Attribute
    {
    }

    public struct NativeArray<T> where T : struct
    {
        readonly T[] array;

        public T this[int index] => array[index];
    }
}

namespace Unity.Collections.LowLevel.Unsafe
{
    [AttributeUsage(AttributeTargets.Field)]
    public class NativeDisableUnsafePtrRestrictionAttribute : Attribute
    {
    }
}

namespace Unity.Jobs
{
    public struct JobHandle
    {
    }
}

namespace UnityEngine.Jobs
{
    public struct TransformAccess
    {
        readonly Transform transform;

        public Vector3 position
        {
            get => transform.position;
            set => transform.position = value;
        }
    }

    public interface IJobParallelForTransform
    {
        void Execute(int index, TransformAccess transform);
    }
}
