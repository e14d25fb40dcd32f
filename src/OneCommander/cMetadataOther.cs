/*
 * Carries two display strings: OtherMetadataPanel draws Left at the left edge and Right
 * right-aligned.
 */
namespace OneCommander
{
    public class cMetadataOther
    {
        string _Left;
        string _Right;


        public string Left { get => _Left; set => _Left = value; }
        public string Right { get => _Right; set => _Right = value; }
    }
}
