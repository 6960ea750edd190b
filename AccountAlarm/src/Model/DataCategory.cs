/*
 * Turns the breach service's data class names into a short list of categories, matching names
 * without regard to case.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace AccountAlarm.Model
{
    public static class DataCategory
    {
        /// <summary>
        /// The breach service's data class names by category; any other name is Diverse.
        /// </summary>
        private static readonly Dictionary<string, DataCategoryEnum> _categories = new Dictionary<string, DataCategoryEnum>(StringComparer.OrdinalIgnoreCase)
        {
            ["Usernames"] = DataCategoryEnum.Username,
            ["Passwords"] = DataCategoryEnum.Password,
            ["Email addresses"] = DataCategoryEnum.Email,
            ["Names"] = DataCategoryEnum.Personal,
            ["Dates of birth"] = DataCategoryEnum.Personal,
            ["Genders"] = DataCategoryEnum.Personal,
            ["Phone numbers"] = DataCategoryEnum.Personal,
            ["Physical addresses"] = DataCategoryEnum.Personal,
            ["Credit cards"] = DataCategoryEnum.Financial,
            ["Partial credit card data"] = DataCategoryEnum.Financial,
            ["Bank account numbers"] = DataCategoryEnum.Financial,
        };

        /// <summary>
        /// Each category of the given data classes once, highest priority first.
        /// </summary>
        public static List<DataCategoryEnum> RetrieveDataCategories(List<string> dataClasses)
        {
            // Example: Passwords, names, Genders and Foo give Password, Personal, Personal and
            // Diverse; Distinct keeps one Personal, and the order follows the enum's numeric
            // values, largest first. An empty list gives an empty list; a null list or a null name
            // throws ArgumentNullException.
            return dataClasses
                .Select(x => _categories.TryGetValue(x, out DataCategoryEnum category) ? category : DataCategoryEnum.Diverse)
                .Distinct()
                .OrderByDescending(x => x)
                .ToList();
        }
    }
}
