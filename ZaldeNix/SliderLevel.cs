/*
 * Extends Slider with three double dependency properties, Level, MinLevel and MaxLevel, for its
 * template to draw. Level and MinLevel default to 0 and MaxLevel to 1, and nothing here clamps
 * Level to that range. The static constructor points the default style key at this type, so the
 * control takes its template from the assembly's theme style rather than Slider's.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZaldeNix
{
  /// <summary>
  /// A slider that also shows a level, between MinLevel and MaxLevel, behind its track.
  /// </summary>
  public class SliderLevel : Slider
  {
    public static readonly DependencyProperty LevelProperty = DependencyProperty.Register("Level", typeof(double), typeof(SliderLevel));
    public static readonly DependencyProperty MinLevelProperty = DependencyProperty.Register("MinLevel", typeof(double), typeof(SliderLevel));
    public static readonly DependencyProperty MaxLevelProperty = DependencyProperty.Register("MaxLevel", typeof(double), typeof(SliderLevel), new PropertyMetadata(1.0));

    static SliderLevel()
    {
      DefaultStyleKeyProperty.OverrideMetadata(typeof(SliderLevel), new FrameworkPropertyMetadata(typeof(SliderLevel)));
    }

    public double Level
    {
      get { return (double)GetValue(LevelProperty); }
      set { SetValue(LevelProperty, value); }
    }

    public double MinLevel
    {
      get { return (double)GetValue(MinLevelProperty); }
      set { SetValue(MinLevelProperty, value); }
    }

    public double MaxLevel
    {
      get { return (double)GetValue(MaxLevelProperty); }
      set { SetValue(MaxLevelProperty, value); }
    }
  }
}
