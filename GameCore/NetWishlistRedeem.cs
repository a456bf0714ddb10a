/*
 * Network object holding only a user ID string for a wishlist redeem request.
 */
namespace GameCore
{
    public class NetWishlistRedeem : NetObj
    {
        public string userId;
    }
}
