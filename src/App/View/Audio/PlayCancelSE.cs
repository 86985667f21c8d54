/*
 * Variant of PlaySEBase that supplies the sound name SE_003.
 */
namespace App.View.Audio
{
    public class PlayCancelSE : PlaySEBase
    {
        public override string GetSEName()
        {
            return "SE_003";
        }
    }
}
