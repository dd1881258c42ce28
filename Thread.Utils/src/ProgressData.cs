/*
 * An IProgressData whose text and value are fixed at construction.
 */
namespace Thread.Utils
{
  public class ProgressData : IProgressData
  {
    public string Text { get; private set; }
    public double Value { get; private set; }

    public ProgressData(string text, double value)
    {
      Text = text;
      Value = value;
    }
  }
}
