// Stand-in for the ldtk JSON data model (the classes generated from the LDtk level editor's JSON schema):
// the parts of an .ldtk file that LdtkLoader reads, filled from the file by Newtonsoft.Json.
using Newtonsoft.Json;

namespace ldtk
{
    public class LdtkJson
    {
        [JsonProperty("defs")] public Definitions Defs { get; set; }
        [JsonProperty("levels")] public Level[] Levels { get; set; }

        public static LdtkJson FromJson(string json) => JsonConvert.DeserializeObject<LdtkJson>(json);
    }

    public class Definitions
    {
        [JsonProperty("tilesets")] public TilesetDefinition[] Tilesets { get; set; }
    }

    public class TilesetDefinition
    {
        [JsonProperty("uid")] public long Uid { get; set; }
        [JsonProperty("relPath")] public string RelPath { get; set; }
        [JsonProperty("tileGridSize")] public long TileGridSize { get; set; }
    }

    public class Level
    {
        [JsonProperty("identifier")] public string Identifier { get; set; }
        [JsonProperty("pxWid")] public long PxWid { get; set; }
        [JsonProperty("pxHei")] public long PxHei { get; set; }
        [JsonProperty("worldX")] public long WorldX { get; set; }
        [JsonProperty("worldY")] public long WorldY { get; set; }
        [JsonProperty("layerInstances")] public LayerInstance[] LayerInstances { get; set; }
    }

    public class LayerInstance
    {
        [JsonProperty("__identifier")] public string Identifier { get; set; }
        [JsonProperty("__tilesetDefUid")] public long? TilesetDefUid { get; set; }
        [JsonProperty("entityInstances")] public EntityInstance[] EntityInstances { get; set; }
        [JsonProperty("autoLayerTiles")] public TileInstance[] AutoLayerTiles { get; set; }
        [JsonProperty("gridTiles")] public TileInstance[] GridTiles { get; set; }
    }

    public class EntityInstance
    {
        [JsonProperty("__identifier")] public string Identifier { get; set; }
        [JsonProperty("__pivot")] public float[] Pivot { get; set; }
        [JsonProperty("__tags")] public string[] Tags { get; set; }
        [JsonProperty("__tile")] public TilesetRectangle Tile { get; set; }
        [JsonProperty("px")] public long[] Px { get; set; }
    }

    public class TilesetRectangle
    {
        [JsonProperty("tilesetUid")] public long TilesetUid { get; set; }
        [JsonProperty("x")] public long X { get; set; }
        [JsonProperty("y")] public long Y { get; set; }
        [JsonProperty("w")] public long W { get; set; }
        [JsonProperty("h")] public long H { get; set; }
    }

    public class TileInstance
    {
        [JsonProperty("px")] public long[] Px { get; set; }
        [JsonProperty("src")] public long[] Src { get; set; }
        [JsonProperty("t")] public long T { get; set; }
    }
}
