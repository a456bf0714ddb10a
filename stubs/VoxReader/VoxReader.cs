// Stand-in for VoxReader (a reader of MagicaVoxel .vox files): reads the chunks of a real file
// (VOX header, MAIN, SIZE/XYZI models, RGBA palette, nTRN/nGRP/nSHP scene nodes, MATL materials).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using VoxReader.Interfaces;

namespace VoxReader
{
    public struct Vector3
    {
        public int X, Y, Z;
        public Vector3(int x, int y, int z) { X = x; Y = y; Z = z; }
    }

    public struct Color
    {
        public byte R, G, B, A;
    }

    public struct Voxel
    {
        public Vector3 Position;
        // index into Palette.Colors (the file's index minus one)
        public int ColorIndex;
    }

    public class Palette
    {
        public Color[] Colors;
    }

    public class TransformFrame
    {
        public byte Rotation;
        public Vector3 Translation;
    }

    public static class VoxReader
    {
        public static IVoxFile Read(byte[] bytes)
        {
            var r = new BinaryReader(new MemoryStream(bytes));
            if (Encoding.ASCII.GetString(r.ReadBytes(4)) != "VOX ")
                throw new InvalidDataException("Not a MagicaVoxel .vox file");
            r.ReadInt32(); // version
            if (ReadId(r) != "MAIN")
                throw new InvalidDataException("The .vox file has no MAIN chunk");
            r.ReadInt32();
            var end = r.ReadInt32();
            end += (int)r.BaseStream.Position;

            var file = new VoxFile();
            var chunks = new List<IChunk>();
            var models = new List<Model>();
            Vector3 size = default;
            while (r.BaseStream.Position < end)
            {
                var id = ReadId(r);
                var contentSize = r.ReadInt32();
                var childrenSize = r.ReadInt32();
                var next = r.BaseStream.Position + contentSize + childrenSize;
                IChunk chunk = null;
                switch (id)
                {
                    case "SIZE":
                        size = new Vector3(r.ReadInt32(), r.ReadInt32(), r.ReadInt32());
                        break;
                    case "XYZI":
                        var voxels = new Voxel[r.ReadInt32()];
                        for (var i = 0; i < voxels.Length; i++)
                            voxels[i] = new Voxel
                            {
                                Position = new Vector3(r.ReadByte(), r.ReadByte(), r.ReadByte()),
                                ColorIndex = r.ReadByte() - 1
                            };
                        models.Add(new Model { Id = models.Count, Size = size, Voxels = voxels });
                        break;
                    case "RGBA":
                        file.Palette = new Palette { Colors = new Color[256] };
                        for (var i = 0; i < 256; i++)
                            file.Palette.Colors[i] = new Color { R = r.ReadByte(), G = r.ReadByte(), B = r.ReadByte(), A = r.ReadByte() };
                        break;
                    case "nTRN":
                    {
                        r.ReadInt32();
                        var attributes = ReadDict(r);
                        var node = new TransformNode { ChildNodeId = r.ReadInt32(), Name = attributes.GetValueOrDefault("_name") };
                        r.ReadInt32(); // reserved
                        r.ReadInt32(); // layer
                        node.Frames = new TransformFrame[r.ReadInt32()];
                        for (var i = 0; i < node.Frames.Length; i++)
                        {
                            var frame = ReadDict(r);
                            var t = frame.GetValueOrDefault("_t")?.Split(' ').Select(int.Parse).ToArray();
                            node.Frames[i] = new TransformFrame
                            {
                                Rotation = frame.TryGetValue("_r", out var rot) ? byte.Parse(rot) : (byte)0,
                                Translation = t != null ? new Vector3(t[0], t[1], t[2]) : default
                            };
                        }
                        chunk = node;
                        break;
                    }
                    case "nGRP":
                    {
                        r.ReadInt32();
                        ReadDict(r);
                        var children = new int[r.ReadInt32()];
                        for (var i = 0; i < children.Length; i++)
                            children[i] = r.ReadInt32();
                        chunk = new GroupNode { ChildrenNodes = children };
                        break;
                    }
                    case "nSHP":
                    {
                        r.ReadInt32();
                        ReadDict(r);
                        var ids = new int[r.ReadInt32()];
                        for (var i = 0; i < ids.Length; i++)
                        {
                            ids[i] = r.ReadInt32();
                            ReadDict(r);
                        }
                        chunk = new ShapeNode { Models = ids };
                        break;
                    }
                    case "MATL":
                        chunk = new Material { Id = r.ReadInt32(), Attributes = ReadDict(r) };
                        break;
                }
                chunks.Add(chunk ?? new Chunk());
                r.BaseStream.Position = next;
            }
            if (file.Palette == null)
                throw new NotSupportedException("The .vox file has no RGBA palette (MagicaVoxel's default palette is not supported)");

            // A model placed by several shape nodes is listed once per placement; the later ones are copies.
            var placed = chunks.OfType<ShapeNode>().SelectMany(x => x.Models).ToList();
            file.Models = placed.Count == 0
                ? models.ToArray()
                : placed.Select((id, i) => models[id].With(placed.IndexOf(id) != i)).ToArray();
            file.Chunks = chunks.ToArray();
            return file;
        }

        static string ReadId(BinaryReader r) => Encoding.ASCII.GetString(r.ReadBytes(4));

        static string ReadString(BinaryReader r) => Encoding.UTF8.GetString(r.ReadBytes(r.ReadInt32()));

        static Dictionary<string, string> ReadDict(BinaryReader r)
        {
            var dict = new Dictionary<string, string>();
            for (var n = r.ReadInt32(); n > 0; n--)
                dict[ReadString(r)] = ReadString(r);
            return dict;
        }

        class VoxFile : IVoxFile
        {
            public IModel[] Models { get; set; }
            public IChunk[] Chunks { get; set; }
            public Palette Palette { get; set; }
        }

        class Model : IModel
        {
            public int Id { get; set; }
            public Vector3 Size { get; set; }
            public Voxel[] Voxels { get; set; }
            public bool IsCopy { get; set; }

            public Model With(bool isCopy) => new Model { Id = Id, Size = Size, Voxels = Voxels, IsCopy = isCopy };
        }

        class Chunk : IChunk
        {
        }

        class TransformNode : Chunk, ITransformNodeChunk
        {
            public string Name { get; set; }
            public int ChildNodeId { get; set; }
            public TransformFrame[] Frames { get; set; }
        }

        class GroupNode : Chunk, IGroupNodeChunk
        {
            public int[] ChildrenNodes { get; set; }
        }

        class ShapeNode : Chunk, IShapeNodeChunk
        {
            public int[] Models { get; set; }
        }

        class Material : Chunk, IMaterialChunk
        {
            public int Id { get; set; }
            public Dictionary<string, string> Attributes { get; set; }
        }
    }
}
