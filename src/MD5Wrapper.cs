/*
 * Formats a string's UTF-8 bytes as a decimal list in braces, and returns MyMD5's hash string in
 * lowercase.
 */
using System;
using System.Text;

public static class MD5Wrapper
{
    public static string BytesTest(string strTest)
    {
        byte[] data = new UTF8Encoding().GetBytes(strTest);
        string arrNotation = string.Empty;
        foreach (byte b in data)
        {
            // The separator is added only after the first byte, so "Ab" gives "{65, 66}" and an
            // empty string gives "{}".
            if (arrNotation.Length > 0)
            {
                arrNotation = arrNotation + ", " + b.ToString();
            }
            else
            {
                arrNotation += b.ToString();
            }
        }
        
        arrNotation = "{" + arrNotation + "}";
        
        return arrNotation;
    }
    
    public static string Md5Sum(string strToEncrypt)
    {
       return MyMD5.MD5.GetHashString(strToEncrypt).ToLower();
    }
}
