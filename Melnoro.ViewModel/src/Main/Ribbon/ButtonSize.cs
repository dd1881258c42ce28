/*
 * Three sizes a ribbon button can have: small, medium and large.
 */
namespace Melnoro.ViewModel.Main.Ribbon
{
	public enum ButtonSize
	{
		Small,
		Medium,
		Large
	}
}
