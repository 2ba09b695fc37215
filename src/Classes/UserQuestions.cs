namespace epass.Classes
{
    /// <summary>
    /// A secret question and its answer as the web service sends it.
    /// </summary>
    public class UserQuestions
    {
        public string Question { get; set; }
        public string Answer { get; set; }
    }
}
