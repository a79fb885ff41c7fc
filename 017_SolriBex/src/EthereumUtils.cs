/*
 * Converts an Ethereum hex address into its EIP-55 mixed-case checksum form, using Nethereum's
 * Keccak-256 over the lowercase hex text of the address.
 */
using System;
using System.Linq;
using Nethereum.Util;

public static class EthereumUtils
{
    // Convert to checksum address (EIP-55)
    public static string ToChecksumAddress(string address)
    {
        address = address.ToLower().Replace("0x", "");
        string hash = Keccak256(address);

        var checksummedAddress = new System.Text.StringBuilder("0x");

        // Each letter whose matching hash hex digit is 8 or more becomes uppercase; digits are
        // unchanged by ToUpper.
        for (int i = 0; i < address.Length; i++)
        {
            if (int.Parse(hash[i].ToString(), System.Globalization.NumberStyles.HexNumber) >= 8)
            {
                checksummedAddress.Append(char.ToUpper(address[i]));
            }
            else
            {
                checksummedAddress.Append(address[i]);
            }
        }

        return checksummedAddress.ToString();
    }


    // Keccak-256 hash function using Nethereum.Util
    private static string Keccak256(string input)
    {
        var sha3 = new Sha3Keccack();
        return sha3.CalculateHash(input);
    }

}
