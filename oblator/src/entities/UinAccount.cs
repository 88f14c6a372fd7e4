/*
 * Holds one account's uin, openid and token, plus a numeric time.
 */
namespace oblator.entities
{
    public class UinAccount
    {
        internal string uin { get; set; }
        internal string openid { get; set; }
        internal string token { get; set; }
        internal long time { get; set; }
    }
}
