namespace Project.Models.Functions
{
    /// <summary>
    /// The one-value answer for a written file
    /// </summary>
    public class g<T>
    {
        public T fileName { get; set; }

        public g(T value)
        {
            fileName = value;
        }
    }
}
