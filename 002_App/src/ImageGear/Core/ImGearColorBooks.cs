using System.Collections.Generic;

namespace ImageGear.Core
{
    /// <summary>
    /// The colour books known to the library, one for each vendor id.
    /// </summary>
    public static class ImGearColorBooks
    {
        private static readonly Dictionary<ImGearSpotColorVendorID, ImGearColorBook> books = new Dictionary<ImGearSpotColorVendorID, ImGearColorBook>();

        /// <summary>
        /// The books of each vendor; a file names the vendor by the first id of its group.
        /// </summary>
        private static readonly ImGearSpotColorVendorID[][] groups =
        {
            new[] { ImGearSpotColorVendorID.SynPantone, ImGearSpotColorVendorID.PantoneCoated, ImGearSpotColorVendorID.PantoneProcess, ImGearSpotColorVendorID.PantoneProSlim, ImGearSpotColorVendorID.PantoneUncoated, ImGearSpotColorVendorID.PantoneMatte, ImGearSpotColorVendorID.PantonePastelCoated, ImGearSpotColorVendorID.PantonePastelUncoated, ImGearSpotColorVendorID.PantoneMetallic, ImGearSpotColorVendorID.PantoneProSlimEuro, ImGearSpotColorVendorID.PantoneProcessUncoated },
            new[] { ImGearSpotColorVendorID.SynFocoltone, ImGearSpotColorVendorID.Focoltone },
            new[] { ImGearSpotColorVendorID.SynTrumatch, ImGearSpotColorVendorID.Trumatch },
            new[] { ImGearSpotColorVendorID.SynToyo, ImGearSpotColorVendorID.Toyo },
            new[] { ImGearSpotColorVendorID.SynHKS, ImGearSpotColorVendorID.HKSE, ImGearSpotColorVendorID.HKSK, ImGearSpotColorVendorID.HKSN, ImGearSpotColorVendorID.HKSZ, ImGearSpotColorVendorID.HKSEProcess, ImGearSpotColorVendorID.HKSKProcess, ImGearSpotColorVendorID.HKSNProcess, ImGearSpotColorVendorID.HKSZProcess },
            new[] { ImGearSpotColorVendorID.SynDIC, ImGearSpotColorVendorID.DIC }
        };

        /// <summary>
        /// Adds the book, in place of any book of the same vendor.
        /// </summary>
        public static void Add(ImGearColorBook book)
        {
            lock (books)
            {
                books[book.VendorID] = book;
            }
        }

        /// <summary>
        /// The book of the vendor, or null.
        /// </summary>
        public static ImGearColorBook Get(ImGearSpotColorVendorID vendorID)
        {
            ImGearColorBook book;
            lock (books)
            {
                return books.TryGetValue(vendorID, out book) ? book : null;
            }
        }

        /// <summary>
        /// The other ids of the vendor's group; none for an id outside the groups.
        /// </summary>
        public static ImGearSpotColorVendorID[] GetSynonyms(ImGearSpotColorVendorID vendorID)
        {
            foreach (ImGearSpotColorVendorID[] group in groups)
            {
                if (System.Array.IndexOf(group, vendorID) >= 0)
                {
                    List<ImGearSpotColorVendorID> synonyms = new List<ImGearSpotColorVendorID>(group);
                    synonyms.Remove(vendorID);
                    return synonyms.ToArray();
                }
            }
            return new ImGearSpotColorVendorID[0];
        }
    }
}
