// Stand-in for the Aseprite importer (ASEParser): reads a real .ase/.aseprite file (header, frames,
// layers, cels with raw or zlib-compressed pixels, palette, tags, slices) into composited RGBA frames.
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace Aseprite
{
    public class AseFile
    {
        public int width, height;
        public List<AseFrame> frames = new();
        public List<AseTag> tags = new();
        public List<AseSlice> slices = new();
    }

    public class AseFrame
    {
        // milliseconds
        public int duration;
        // RGBA bytes, rows from the top
        public byte[] pixels;
    }

    public class AseTag
    {
        public string name;
        public int from, to;
    }

    public class AseSlice
    {
        public string name;
        public List<AseSliceKey> keys = new();
    }

    public class AseSliceKey
    {
        public int frame;
    }

    public static class ASEParser
    {
        class Layer
        {
            public bool visible;
            public int opacity, childLevel;
        }

        class Cel
        {
            public int layer, x, y, opacity, w, h;
            public byte[] data;
        }

        public static AseFile Parse(byte[] bytes) => Parse(new MemoryStream(bytes));

        public static List<AseSlice> ReadSlices(Stream stream) => Parse(stream).slices;

        public static AseFile Parse(Stream stream)
        {
            var r = new BinaryReader(stream);
            r.ReadUInt32();
            if (r.ReadUInt16() != 0xA5E0)
                throw new InvalidDataException("Not an Aseprite file");
            var frameCount = r.ReadUInt16();
            var file = new AseFile { width = r.ReadUInt16(), height = r.ReadUInt16() };
            var depth = r.ReadUInt16();
            var layerOpacityValid = (r.ReadUInt32() & 1) != 0;
            r.ReadBytes(10);
            var transparentIndex = r.ReadByte();
            r.ReadBytes(128 - 29);

            var palette = new byte[256 * 4];
            var layers = new List<Layer>();
            var cels = new Dictionary<(int frame, int layer), Cel>();
            for (var f = 0; f < frameCount; f++)
            {
                var frameStart = stream.Position;
                var frameSize = r.ReadUInt32();
                r.ReadUInt16();
                int chunkCount = r.ReadUInt16();
                var frame = new AseFrame { duration = r.ReadUInt16(), pixels = new byte[file.width * file.height * 4] };
                r.ReadBytes(2);
                var newCount = r.ReadUInt32();
                if (newCount != 0) chunkCount = (int)newCount;
                file.frames.Add(frame);
                var frameCels = new List<Cel>();
                for (var c = 0; c < chunkCount; c++)
                {
                    var chunkStart = stream.Position;
                    var chunkSize = r.ReadUInt32();
                    var type = r.ReadUInt16();
                    switch (type)
                    {
                        case 0x2004:
                        {
                            var flags = r.ReadUInt16();
                            r.ReadUInt16();
                            var layer = new Layer { visible = (flags & 1) != 0, childLevel = r.ReadUInt16() };
                            r.ReadBytes(6);
                            layer.opacity = layerOpacityValid ? r.ReadByte() : 255;
                            layers.Add(layer);
                            break;
                        }
                        case 0x2005:
                        {
                            var cel = new Cel { layer = r.ReadUInt16(), x = r.ReadInt16(), y = r.ReadInt16(), opacity = r.ReadByte() };
                            var celType = r.ReadUInt16();
                            r.ReadBytes(7);
                            if (celType == 1)
                                cel = cels.GetValueOrDefault((r.ReadUInt16(), cel.layer));
                            else if (celType == 0 || celType == 2) // tilemap cels (3) are not read
                            {
                                cel.w = r.ReadUInt16();
                                cel.h = r.ReadUInt16();
                                var size = cel.w * cel.h * (depth / 8);
                                if (celType == 0)
                                    cel.data = r.ReadBytes(size);
                                else
                                {
                                    var compressed = r.ReadBytes((int)(chunkStart + chunkSize - stream.Position));
                                    using var z = new ZLibStream(new MemoryStream(compressed), CompressionMode.Decompress);
                                    cel.data = new byte[size];
                                    z.ReadExactly(cel.data);
                                }
                            }
                            else cel = null;
                            if (cel == null) break;
                            cels[(f, cel.layer)] = cel;
                            frameCels.Add(cel);
                            break;
                        }
                        case 0x0004:
                        {
                            var packets = r.ReadUInt16();
                            var index = 0;
                            for (var p = 0; p < packets; p++)
                            {
                                index += r.ReadByte();
                                int n = r.ReadByte();
                                if (n == 0) n = 256;
                                for (var i = 0; i < n; i++, index++)
                                    SetColor(palette, index, r.ReadByte(), r.ReadByte(), r.ReadByte(), 255);
                            }
                            break;
                        }
                        case 0x2019:
                        {
                            r.ReadUInt32();
                            var first = (int)r.ReadUInt32();
                            var last = (int)r.ReadUInt32();
                            r.ReadBytes(8);
                            for (var i = first; i <= last; i++)
                            {
                                var flags = r.ReadUInt16();
                                SetColor(palette, i, r.ReadByte(), r.ReadByte(), r.ReadByte(), r.ReadByte());
                                if ((flags & 1) != 0) ReadString(r);
                            }
                            break;
                        }
                        case 0x2018:
                        {
                            var count = r.ReadUInt16();
                            r.ReadBytes(8);
                            for (var i = 0; i < count; i++)
                            {
                                var tag = new AseTag { from = r.ReadUInt16(), to = r.ReadUInt16() };
                                r.ReadBytes(13);
                                tag.name = ReadString(r);
                                file.tags.Add(tag);
                            }
                            break;
                        }
                        case 0x2022:
                        {
                            var keyCount = r.ReadUInt32();
                            var flags = r.ReadUInt32();
                            r.ReadUInt32();
                            var slice = new AseSlice { name = ReadString(r) };
                            for (var k = 0; k < keyCount; k++)
                            {
                                var key = new AseSliceKey { frame = (int)r.ReadUInt32() };
                                r.ReadBytes(16);
                                if ((flags & 1) != 0) r.ReadBytes(16);
                                if ((flags & 2) != 0) r.ReadBytes(8);
                                slice.keys.Add(key);
                            }
                            file.slices.Add(slice);
                            break;
                        }
                    }
                    stream.Position = chunkStart + chunkSize;
                }
                foreach (var cel in frameCels.OrderBy(x => x.layer))
                    if (IsVisible(layers, cel.layer))
                        Blend(file, frame.pixels, cel, depth, palette, transparentIndex,
                            layers[cel.layer].opacity * cel.opacity / 255);
                stream.Position = frameStart + frameSize;
            }
            return file;
        }

        static void SetColor(byte[] palette, int index, byte r, byte g, byte b, byte a)
        {
            if (index >= 256) return;
            palette[index * 4] = r;
            palette[index * 4 + 1] = g;
            palette[index * 4 + 2] = b;
            palette[index * 4 + 3] = a;
        }

        static string ReadString(BinaryReader r) => Encoding.UTF8.GetString(r.ReadBytes(r.ReadUInt16()));

        // A layer shows when it and every group above it are visible.
        static bool IsVisible(List<Layer> layers, int index)
        {
            if (index >= layers.Count) return true;
            var level = layers[index].childLevel;
            if (!layers[index].visible) return false;
            for (var i = index - 1; i >= 0 && level > 0; i--)
            {
                if (layers[i].childLevel >= level) continue;
                if (!layers[i].visible) return false;
                level = layers[i].childLevel;
            }
            return true;
        }

        static void Blend(AseFile file, byte[] dst, Cel cel, int depth, byte[] palette, byte transparentIndex, int opacity)
        {
            for (var py = 0; py < cel.h; py++)
            for (var px = 0; px < cel.w; px++)
            {
                int x = cel.x + px, y = cel.y + py;
                if (x < 0 || y < 0 || x >= file.width || y >= file.height) continue;
                int i = py * cel.w + px, r, g, b, a;
                switch (depth)
                {
                    case 32:
                        (r, g, b, a) = (cel.data[i * 4], cel.data[i * 4 + 1], cel.data[i * 4 + 2], cel.data[i * 4 + 3]);
                        break;
                    case 16:
                        (r, g, b, a) = (cel.data[i * 2], cel.data[i * 2], cel.data[i * 2], cel.data[i * 2 + 1]);
                        break;
                    default:
                        int c = cel.data[i];
                        if (c == transparentIndex) continue;
                        (r, g, b, a) = (palette[c * 4], palette[c * 4 + 1], palette[c * 4 + 2], palette[c * 4 + 3]);
                        break;
                }
                a = a * opacity / 255;
                if (a == 0) continue;
                var d = (y * file.width + x) * 4;
                int da = dst[d + 3], oa = a + da * (255 - a) / 255;
                dst[d] = (byte)((r * a + dst[d] * da * (255 - a) / 255) / oa);
                dst[d + 1] = (byte)((g * a + dst[d + 1] * da * (255 - a) / 255) / oa);
                dst[d + 2] = (byte)((b * a + dst[d + 2] * da * (255 - a) / 255) / oa);
                dst[d + 3] = (byte)oa;
            }
        }
    }
}
