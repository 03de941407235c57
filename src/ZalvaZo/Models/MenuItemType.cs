namespace ZalvaZo.Models
{
    public enum MenuItemType
    {
        Browse,
        Account,
        Transfer,
        FundWallet,
        WithdrawCash,
        History,
        ChatWithUs,
        Cug,
        About,
        LogOut,
        /// <summary>
        /// Home is an alias for Browse, value 0; MenuPage's list follows this order.
        /// </summary>
        Home = Browse
    }
}
