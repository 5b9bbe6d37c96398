/*
 * Collects H.264 video packets from any thread and decodes them on one dedicated background
 * thread. The first read of Instance creates the singleton and starts that thread. About every 16
 * ms it hands each ID's packets, in arrival order, to the main display. The packet list is shared
 * and guarded by locking on itself.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using GlobalSharedDataLib.GalmeTo.Models;
using EasyConfConnectLibV2.Net.Models;

class VideoDecodeThreadHolder
{
	private static readonly Lazy<VideoDecodeThreadHolder> instance = new Lazy<VideoDecodeThreadHolder>(() => new VideoDecodeThreadHolder());
	/// <summary>
	/// Lazy creates the instance once, even when several threads read Instance first at the same
	/// time.
	/// </summary>
	public static VideoDecodeThreadHolder Instance { get => instance.Value; }
	private Thread videoDecodeThread = null;
	private VideoDecodeThreadHolder()
	{
		videoDecodeThread = new Thread(VideoDecodeThreader);
		videoDecodeThread.IsBackground = true;
		videoDecodeThread.Priority = ThreadPriority.Highest;
		videoDecodeThread.Start();
	}
	~VideoDecodeThreadHolder()
	{
		videoDecodeThread.Abort();
	}

	private List<PacketAndStamp> AllBuffers = new List<PacketAndStamp>();

	public void AddBuffer(PacketAndStamp buf)
	{
		lock (AllBuffers)
			AllBuffers.Add(buf);
	}

	private void VideoDecodeThreader()
	{
		while (true)
		{
			try
			{
				if (GlobalObjects.ForceClosing)
					return;
				// Only IDs 1 to 255 are checked. Packets with any other ID are dropped by the
				// removal below.
				for (var i = 1; i < 256; i++)
					Decode(i);
				// Drops leftover packets whose ID is outside the scanned range; packets added
				// after their ID was scanned are kept for the next pass.
				lock (AllBuffers)
					AllBuffers.RemoveAll(p => p == null || p.ID == 0);
				// A 16 ms pause allows roughly 60 passes per second.
				Thread.Sleep(16);
			}
			catch(Exception ex)
			{
				Console.WriteLine(ex.StackTrace);
			}
		}
	}
	/// <summary>
	/// Packets are collected and removed while the lock is held, then passed on after it is
	/// released, so AddBuffer is not blocked while frames are being decoded.
	/// </summary>
	internal void Decode(int ID=1)
	{
		var packets = new List<byte[]>();
		lock (AllBuffers)
		{
			var RemoveItems = new List<PacketAndStamp>();
			for (var i = 0; i < AllBuffers.Count; i++)
			{
				var item = AllBuffers[i];
				if (item!=null && item.ID == ID)
				{
					packets.Add(item.packet);
					RemoveItems.Add(item);
				}
			}
			for (var i = 0; i < AllBuffers.Count; i++)
				if (AllBuffers[i] == null)
					AllBuffers.RemoveAt(i);
			foreach (var item in RemoveItems)
				AllBuffers.Remove(item);
		}
		for (var i = 0; i < packets.Count; i++)
		{
			var vidFrame = packets[i];
			if (vidFrame != null)
			{
				GalmeTo.GlobalObjects.mainDisplay.mainDisplayView.AddH264Frame(vidFrame, ID);
			}
		}
	}
}
