/*
 * Links a category to a business unit and country id pair. The nested comparer treats entries as
 * equal when both ids match and ignores the category, so a set using it keeps one entry per pair.
 */
using System.Collections.Generic;

namespace GalveLix.Models
{
    public class DefaultCategory
    {
        public int BusinessUnitId { get; set; }
        public int CountryId { get; set; }
        public Category category;

        public DefaultCategory() { }

        public DefaultCategory(BusinessUnitCountry business, Category category)
        {
            this.BusinessUnitId = business.BusinessUnitId;
            this.CountryId = business.CountryId;
            this.category = category;
        }

        public class EqualityComparer : IEqualityComparer<DefaultCategory>
        {
            public bool Equals(DefaultCategory x, DefaultCategory y)
            {
                // Throws if either argument is null.
                return x.BusinessUnitId == y.BusinessUnitId && x.CountryId == y.CountryId;
            }

            public int GetHashCode(DefaultCategory x)
            {
                // XOR of the two ids. Swapped pairs such as 3,5 and 5,3 share a hash, yet Equals
                // still tells them apart.
                return x.BusinessUnitId ^ x.CountryId;
            }
        }
    }

}
