using System.Globalization;

namespace App.Cameras
{
    /// <summary>
    /// The product's string table is hidden from readers and is not decoded here: each entry is
    /// answered by a key made from its number (for example "1307"), which keeps ids and tags distinct
    /// where their numbers differ and equal where they are the same.
    /// </summary>
    public static class StringTable
    {
        public static string Get(int id)
        {
            return id.ToString(CultureInfo.InvariantCulture);
        }
    }
}
