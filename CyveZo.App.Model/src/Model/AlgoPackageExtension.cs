/*
 * Translates the algorithm package reported in a device's BLE identifier into a product
 * information platform. It is an extension method that callers invoke on the enum value.
 */
using System;
using ProductInformationPlatform = Model.ProductInformationPlatform;

namespace Model
{
    public static class AlgoPackageExtension
    {
        /// <summary>
        /// Unknown maps to Dooku2, the same as QCC_Dooku_2. Any other unlisted value throws
        /// NotImplementedException.
        /// </summary>
        public static ProductInformationPlatform ToProductInformationPlatform(this CyveZo.XPlatform.BleIdentifier.AlgoPackage type)
        {
            switch (type)
            {
                case CyveZo.XPlatform.BleIdentifier.AlgoPackage.CSR_Palpatine: return ProductInformationPlatform.Palpatine6;
                case CyveZo.XPlatform.BleIdentifier.AlgoPackage.QCC_Dooku_1  : return ProductInformationPlatform.Dooku1;
                case CyveZo.XPlatform.BleIdentifier.AlgoPackage.QCC_Dooku_2  : return ProductInformationPlatform.Dooku2;
                case CyveZo.XPlatform.BleIdentifier.AlgoPackage.Unknown      : return ProductInformationPlatform.Dooku2;
                // The message carries the enum name, or its number if the value has no name. A
                // package value added to the enum without a case here fails at this point instead
                // of silently falling back.
                default: throw new NotImplementedException(type.ToString());
            }
        }
    }
}
