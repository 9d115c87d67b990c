/*
 * Gives a product name: a non-empty name passed in is returned as it is, and otherwise the name
 * comes from LifeInformation2. Only an exact match to one of three constants yields a specific
 * product string; any other value yields the unknown-product resource.
 */
namespace Sony.SDScanUtility
{
    /// <summary>
    /// Judgment Product name.
    /// </summary>
    static class JudgmentProductName
    {
        #region const variables

        // SF-G32 LifeInformation2.
        private const ulong SF_G32_LifeInformation2 = 106496000UL;

        // SF-G64 LifeInformation2.
        private const ulong SF_G64_LifeInformation2 = 212992000UL;

        // SF-G128 LifeInformation2.
        private const ulong SF_G128_LifeInformation2 = 425984000UL;

        #endregion

        #region method

        /// <summary>
        /// Get product name for SFG.
        /// </summary>
        /// <param name="ProductName">Productname.</param>
        /// <param name="LifeInformation2">Life information2.</param>
        /// <returns>Product name.</returns>
        public static string GetProductNameForSFG(string ProductName, ulong LifeInformation2)
        {
            string ret = string.Empty;

            // A null ProductName is not equal to string.Empty, so null is returned unchanged
            // rather than going through the lookup.
            if (ProductName != string.Empty)
            {
                ret = ProductName;
            }
            else
            {
                // The match is exact, and each constant is twice the one before it. For example,
                // 212992000 gives the SF-G64 name, while 212992001 falls to the default.
                switch (LifeInformation2)
                {
                    case SF_G32_LifeInformation2:
                        ret = Properties.Resources.ProductName_SF_G32;
                        break;

                    case SF_G64_LifeInformation2:
                        ret = Properties.Resources.ProductName_SF_G64;
                        break;

                    case SF_G128_LifeInformation2:
                        ret = Properties.Resources.ProductName_SF_G128;
                        break;

                    default:
                        ret = Properties.Resources.ProductName_Unkwnon;
                        break;
                }
            }

            return ret;
        }

        #endregion
    }
}
