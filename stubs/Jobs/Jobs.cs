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

    // Nothing allocates one here: no job is scheduled.
    public struct NativeArray<T> where T : struct
    {
        public T this[int index] => throw new InvalidOperationException("The NativeArray has not been allocated");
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
    // Only the job system hands one out, and nothing schedules a job here.
    public struct TransformAccess
    {
        public Vector3 position
        {
            get => throw new InvalidOperationException("No job is running");
            set => throw new InvalidOperationException("No job is running");
        }
    }

    public interface IJobParallelForTransform
    {
        void Execute(int index, TransformAccess transform);
    }
}
