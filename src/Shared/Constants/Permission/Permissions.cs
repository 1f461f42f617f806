namespace admin_web.Shared.Constants.Permission
{
    public static class Permissions
    {
        /// <summary>
        /// The claim type that carries a permission in the sign-in token.
        /// </summary>
        public const string ClaimType = "Permission";

        public static class Products
        {
            public const string View = "Permissions.Products.View";
        }
    }
}
