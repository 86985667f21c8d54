/*
 * A UISprite subclass with no members of its own.
 */
namespace App.View.Common
{
    public class SpriteView : UISprite
    {
    }
}
