using System.Collections.Generic;
using GroundSchool.Core.DataModels;

namespace GroundSchool.Core
{
    public partial class ReferenceImagesCollection
    {
        /// <summary>The figures the quiz's question refers to.</summary>
        public IEnumerable<Image> ForQuiz(Quiz quiz) => Image.GetList(quiz.Question.FigureIds);
    }
}
