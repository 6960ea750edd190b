namespace AccountAlarm.Model
{
    /// <summary>
    /// They are sorted by the priority of the category.
    /// A lower value means a lower priority.
    /// </summary>
    public enum DataCategoryEnum
    {
        /// <summary>
        /// The order is meaningful: Diverse = 0 is lowest and Username = 5 is highest, so moving or
        /// inserting members changes priorities.
        /// </summary>
        Diverse,
        Financial,
        Personal,        
        Email,
        Password,
        Username
    }
}
