namespace Model.Entities
{
    public class Log
    {
        public int LogId { get; set; }
        /// <summary>
        /// Holds a User.UserId.
        /// </summary>
        public int UserId { get; set; }
        public string Description { get; set; }
        public string InformationPC { get; set; }
    }
}
