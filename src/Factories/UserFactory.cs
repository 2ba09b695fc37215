/*
 * Builds a User from the web service's parsed JSON. It copies the login, the name and each
 * question-and-answer pair into a new list, in the order the JSON gives them.
 */
using System.Collections.Generic;
using epass.Classes;
using epass.Models;
using Newtonsoft.Json.Linq;

namespace epass.Factories
{
    public class UserFactory
    {
        /// <summary>
        /// Reads the web service's user object:
        /// {"login":"...","name":"...","questionList":[{"question":"...","answer":"..."}]}.
        /// </summary>
        public static User getObject(JObject json)
        {
            User user = new User();
            user.Login = (string)json["login"];
            user.Name = (string)json["name"];
            user.QuestionList = new List<UserQuestions>();
            // questionList must be present and hold only objects. A missing key makes the foreach
            // fail on null, and a non-object item fails the JObject cast; a missing login, name,
            // question or answer just becomes null.
            foreach (JObject question in json["questionList"])
            {
                UserQuestions userQuestion = new UserQuestions();
                userQuestion.Question = (string)question["question"];
                userQuestion.Answer = (string)question["answer"];
                user.QuestionList.Add(userQuestion);
            }
            return user;
        }
    }
}
