// Stand-in for VoxReader (a reader of MagicaVoxel .vox files): the interfaces of what it reads.
using System.Collections.Generic;

namespace VoxReader.Interfaces
{
    public interface IVoxFile
    {
        IModel[] Models { get; }
        IChunk[] Chunks { get; }
        Palette Palette { get; }
    }

    public interface IModel
    {
        int Id { get; }
        Vector3 Size { get; }
        Voxel[] Voxels { get; }
        bool IsCopy { get; }
    }

    public interface IChunk
    {
    }

    public interface INodeChunk : IChunk
    {
    }

    public interface ITransformNodeChunk : INodeChunk
    {
        string Name { get; }
        int ChildNodeId { get; }
        TransformFrame[] Frames { get; }
    }

    public interface IGroupNodeChunk : INodeChunk
    {
        int[] ChildrenNodes { get; }
    }

    public interface IShapeNodeChunk : INodeChunk
    {
        int[] Models { get; }
    }

    public interface IMaterialChunk : IChunk
    {
        int Id { get; }
        Dictionary<string, string> Attributes { get; }
    }
}
