namespace GameCore
{
    // the light item a light is the model of
    public partial class Light2D
    {
        public Item item;
        public string itemId;
    }
}
