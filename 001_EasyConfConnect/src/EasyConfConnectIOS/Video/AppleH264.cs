/*
 * Declares an empty class with only a parameterless constructor.
 */
using System.Drawing.Imaging;
using EasyConfConnectLibV2.Net.Models;

namespace EasyConfConnectIOS.Video
{
	public class AppleH264
	{
		public AppleH264()
		{
		}
	}
}
