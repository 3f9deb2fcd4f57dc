/*
 * Maps an AlgoPackage value to the ProductInformationPlatform used by the BLE identifier layer
 * through one switch, with no state kept between calls.
 */
namespace CyveZo.App.Model
{
    using CyveZo.XPlatform.BleIdentifier;
    using System;
    public static class AlgoPackageExtension
    {
        public static ProductInformationPlatform ToProductInformationPlatform(this AlgoPackage type)
        {
            switch (type)
            {
                case AlgoPackage.Palpatine:
                    return ProductInformationPlatform.Palpatine6;
                case AlgoPackage.Dooku1:
                    return ProductInformationPlatform.Dooku1;
                case AlgoPackage.Dooku2:
                    return ProductInformationPlatform.Dooku2;
                case AlgoPackage.Dooku3:
                    return ProductInformationPlatform.Dooku3;
                case AlgoPackage.Palpatine6:
                    return ProductInformationPlatform.Dooku2;
                // Any AlgoPackage value without a case above throws NotImplementedException
                // carrying the value's name, so adding a package value without a case here makes
                // this throw at runtime.
                default:
                    throw new NotImplementedException(type.ToString());
            }
        }
    }
}
