using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace AccountAlarm.Model.HaveIBeenPwned
{
    /// <summary>
    /// this class represents the api result
    /// </summary>
    public class HaveIBeenPwnedDtoV2
    {
        public string Name { get; set; }
        public string Title { get; set; }
        public string Domain { get; set; }

        public DateTime BreachDate { get; set; }
        public DateTime AddedDate { get; set; }
        public DateTime ModifiedDate { get; set; }

        /// <summary>
        /// Stored as double, so large counts are kept without integer overflow.
        /// </summary>
        public double PwnCount { get; set; }
        public string Description { get; set; }

        public List<string> DataClasses { get; set; }

        public bool IsVerified { get; set; }
        public bool IsFabricated { get; set; }
        public bool IsSensitive { get; set; }
        public bool IsRetired { get; set; }
        public bool IsSpamList { get; set; }

        public string LogoPath { get; set; }

        /// <summary>
        /// For javascript
        /// </summary>
        [JsonIgnore]
        public string EMail { get; set; }

        /// <summary>
        /// Only Name and BreachDate are used, so two records with the same name and date hash alike
        /// even if other fields differ.
        /// </summary>
        public override int GetHashCode()
        {

            return CalculateHashCode(Name, BreachDate);
        }

        /// <summary>
        /// Compute Hashcode for given name and date
        /// </summary>
        /// <param name="name">the name of the breach</param>
        /// <param name="date">the date of the breach</param>
        /// <returns></returns>
        public static int CalculateHashCode(string name, DateTime date)
        {
            // unchecked lets the multiply-and-add wrap around instead of throwing on overflow.
            unchecked
            {
                int hash = 13;
                // Example: with a name hash of 5, this gives 13 * 7 + 5 = 96.
                hash = hash * 7 + name.GetHashCode();
                hash = hash * 7 + date.GetHashCode();

                return hash;
            }
        }
    }
}
