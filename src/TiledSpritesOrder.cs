/// <summary>
/// The order in which TiledSpriteAnimator walks the tiles of its texture.
/// </summary>
public enum TiledSpritesOrder
{
    BottomLeftToTopRightRowWise,
    TopLeftToBottomRightRowWise
}
