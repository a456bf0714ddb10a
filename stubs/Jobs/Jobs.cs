// Stand-in for Unity's job system (Unity.Jobs, UnityEngine.Jobs, Unity.Collections, Unity.Burst): a scheduled
// job runs its Execute at once, in a plain loop on the calling thread; Burst compiles nothing.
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
    public enum Allocator { Temp, TempJob, Persistent }

    [AttributeUsage(AttributeTargets.Field)]
    public class ReadOnlyAttribute : Attribute
    {
    }

    public struct NativeArray<T> where T : struct
    {
        readonly T[] array;

        public NativeArray(T[] array, Allocator allocator) { this.array = (T[])array.Clone(); }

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
        public void Complete() { }
    }
}

namespace UnityEngine.Jobs
{
    using Unity.Jobs;

    public struct TransformAccess
    {
        readonly Transform transform;

        internal TransformAccess(Transform transform) { this.transform = transform; }

        public Vector3 position
        {
            get => transform.position;
            set => transform.position = value;
        }
    }

    public struct TransformAccessArray
    {
        internal readonly Transform[] transforms;

        public TransformAccessArray(Transform[] transforms) { this.transforms = transforms; }
    }

    public interface IJobParallelForTransform
    {
        void Execute(int index, TransformAccess transform);
    }

    public static class IJobParallelForTransformExtensions
    {
        public static JobHandle Schedule<T>(this T job, TransformAccessArray transforms)
            where T : struct, IJobParallelForTransform
        {
            for (var i = 0; i < transforms.transforms.Length; i++)
                job.Execute(i, new TransformAccess(transforms.transforms[i]));
            return default;
        }
    }
}
