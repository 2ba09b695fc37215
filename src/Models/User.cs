using System.Collections.Generic;
using epass.Classes;

namespace epass.Models
{
    /// <summary>
    /// The user the web service returns: login, display name and secret questions.
    /// </summary>
    public class User
    {
        public string Login { get; set; }
        public string Name { get; set; }
        public List<UserQuestions> QuestionList { get; set; }
    }
}
