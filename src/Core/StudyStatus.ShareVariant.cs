/*
 * Lists the choices for sharing a result: ask, always share or never share.
 */
namespace GroundSchool.Core
{
    public static partial class StudyStatus
    {
        public enum ShareVariant
        {
            Ask,
            Share,
            Never
        }
    }
}
