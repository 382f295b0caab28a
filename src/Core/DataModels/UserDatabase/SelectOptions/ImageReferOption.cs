namespace GroundSchool.Core.DataModels.UserDatabase.SelectOptions
{
    /// <summary>Which figure questions OnlyImageRelatedQuestions keeps.</summary>
    public enum ImageReferOption
    {
        All,
        AsOption,
        ForQuestion
    }
}
