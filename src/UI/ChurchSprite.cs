namespace _Project.Develop.Runtime.UI
{
    /// <summary>
    /// 1-based numbers of ChurchUITheme.Sprites, as ChurchUITheme.Sprite takes them.
    /// </summary>
    public static class ChurchSprite
    {
        public const int ButtonNormal = 2;
        public const int ButtonFocused = 3;
    }
}
