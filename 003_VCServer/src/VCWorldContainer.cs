/*
 * Callback that a world uses to ask its host window to redraw.
 */
namespace VCServer
{
	public interface VCWorldContainer
	{
		void UpdateView();
	}
}
