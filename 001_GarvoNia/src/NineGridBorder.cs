using System.Windows.Controls;

/// <summary>
/// The border of TabRecommend's auto-turn tip.
/// </summary>
public class NineGridBorder : Border
{
}
