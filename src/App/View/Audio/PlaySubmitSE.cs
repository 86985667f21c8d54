/*
 * Variant of PlaySEBase that supplies the sound name SE_001.
 */
namespace App.View.Audio
{
    public class PlaySubmitSE : PlaySEBase
    {
        public override string GetSEName()
        {
            return "SE_001";
        }
    }
}
