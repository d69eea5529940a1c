namespace BraviLor.Scripts.Models.LocalArea
{
    public class LocalAreaCategory
    {
        public string Name { get; set; }
        public string Query { get; set; }
        public string Color { get; set; }
        /// <summary>
        /// IsEnabled is app state, since the API category has no such field.
        /// </summary>
        public bool IsEnabled { get; set; }
        public int Id { get; set; } 
    }
}
