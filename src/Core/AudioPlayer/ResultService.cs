/*
 * Plays the passed or failed sound for a finished quiz result, but only while the session's sound
 * setting is on.
 */
using CommonLibrary.Media;
using GroundSchool.Core.Ralrevia;

namespace GroundSchool.Core.AudioPlayer
{
    public static class ResultService
    {
        public static void PlaySoundIfNeeded(QuizResult result)
        {
            if (SessionManager.Current.SoundOn)
                DSSound.Play(result.IsPassed ? RalreviaHelper.Sounds.PASSED : RalreviaHelper.Sounds.FAILED);
        }
    }
}
