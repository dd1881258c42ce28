/*
 * Converts byte counts to kilobytes or megabytes using 1024-based division.
 */
namespace Melnoro.IKPBasis.CommonExtensions
{
  public static class FileSizeExtensions
  {
    public static double BytesToKBytes(this int numberBytes)
    {
      return numberBytes / 1024.0;
    }

    /// <summary>
    /// Example: 3145728 gives 3.0.
    /// </summary>
    public static double BytesToMBytes(int numberBytes)
    {
      return numberBytes / (1024.0 * 1024.0);
    }
  }
}
