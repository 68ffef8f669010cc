/*
 * Returns a quiz's questions in stored order, or shuffled when the quiz's ShuffleQuestions flag is
 * set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using portal.DTOs;

namespace portal.Extensions
{
    public static class QuizExtensions
    {
        private static readonly Random _rng = Random.Shared;

        public static IEnumerable<QuizQuestionDTO> GetShuffledQuestions(this CourseQuizDTO quiz)
        {
            if (!quiz.ShuffleQuestions)
                return quiz.Questions;
            // Each question gets one random key from the shared, thread-safe Random. The result is
            // lazy, so every enumeration draws new keys and yields a new order.
            return quiz.Questions.OrderBy(q => _rng.Next());
        }
    }
}
