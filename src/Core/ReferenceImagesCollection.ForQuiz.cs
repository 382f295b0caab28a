using System.Collections.Generic;
using System.Linq;
using GroundSchool.Core.DataModels;

namespace GroundSchool.Core
{
    public partial class ReferenceImagesCollection
    {
        /// <summary>The figures the quiz's question refers to.</summary>
        public IEnumerable<Image> ForQuiz(Quiz quiz) => ForQuestion(quiz.Question);

        internal IEnumerable<Image> ForQuestion(Question question) => question.FigureIds.Select(Image.GetById).Where(i => i != null).ToList();
    }
}
