/*
 * Reads the current process's resident memory size and summed thread CPU usage on macOS through
 * Mach kernel calls. The static constructor looks up the task port once, and both methods reuse it
 * together with a shared task_basic_info buffer.
 */
using System;
using System.Runtime.InteropServices;

public class Memory
{
	private const int KERN_SUCCESS = 0;
	private const int TASK_BASIC_INFO = 4;
	private const int THREAD_INFO_MAX = 1024;
	private const int THREAD_BASIC_INFO = 3;
	private const int TH_FLAGS_IDLE = 0x2;
	private const int TH_USAGE_SCALE = 1000;

	[DllImport("/usr/lib/libSystem.dylib")]
	private static extern int task_info(IntPtr target_task, int flavor, ref task_basic_info task_info_out,
		ref int task_info_outCnt);

	[DllImport("/usr/lib/libSystem.dylib")]
	private static extern int task_threads(IntPtr task, ref IntPtr thread_list, ref int thread_count);

	[DllImport("/usr/lib/libSystem.dylib")]
	private static extern int thread_info(
		IntPtr target_thread, int flavor, ref thread_basic_info thread_info, ref int thread_info_count
	);

	[DllImport("/usr/lib/libSystem.dylib")]
	private static extern int mach_port_deallocate(IntPtr task, uint name);

	[DllImport("/usr/lib/libSystem.dylib")]
	private static extern int vm_deallocate(
		IntPtr target_task, IntPtr address, int size
	);

	private static IntPtr self;
	private static task_basic_info tbi;
	private static int size;

	static Memory()
	{
		tbi = new task_basic_info();
		size = Marshal.SizeOf(typeof(task_basic_info));
		var libc = Dlfcn.dlopen("/usr/lib/libSystem.dylib", 0);
		// Reads the value stored in the mach_task_self_ variable, which is the task port used by
		// every later call.
		self = Dlfcn.GetIntPtr(libc, "mach_task_self_");
		Dlfcn.dlclose(libc);
	}

	/// <summary>
	/// Returns −1 when task_info does not report KERN_SUCCESS.
	/// </summary>
	public static int GetResidentSize()
	{
		var kr = task_info(self, TASK_BASIC_INFO, ref tbi, ref size);
		return (kr == KERN_SUCCESS ? tbi.resident_size : -1);
	}

	/// <summary>
	/// Adds the usage of every non-idle thread as a percentage: a cpu_usage of 500 out of the scale
	/// of 1000 counts as 50. With several threads the total can therefore exceed 100.
	/// </summary>
	public static int GetCPU()
	{
		var kr = task_info(self, TASK_BASIC_INFO, ref tbi, ref size);

		IntPtr thread_list = IntPtr.Zero;
		int thread_count = -1;
		var totalTime = 0.0;

		kr = task_threads(self, ref thread_list, ref thread_count);

		thread_basic_info th_info = new thread_basic_info();
		IntPtr[] cpuTreads = new IntPtr[thread_count];
		int[] threadPorts = new int[thread_count];
		// The kernel returns 32-bit port names; each is widened as unsigned so that high values do
		// not become negative handles.
		Marshal.Copy(thread_list, threadPorts, 0, thread_count);
		for (int i = 0; i < thread_count; ++i)
			cpuTreads[i] = new IntPtr((long)(uint)threadPorts[i]);
		for (int i = 0; i < thread_count; ++i)
		{
			// Reset on every iteration because thread_info overwrites it with the count it
			// actually filled.
			int count = THREAD_INFO_MAX;

			kr = thread_info(cpuTreads[i], THREAD_BASIC_INFO, ref th_info, ref count);
			// Each thread port is released right after its query, and the port-name array itself
			// is freed below at 4 bytes per entry.
			mach_port_deallocate(self, (uint)threadPorts[i]);
			if (th_info.flags != TH_FLAGS_IDLE)
			{
				totalTime = totalTime + Convert.ToDouble(th_info.cpu_usage) / TH_USAGE_SCALE * 100.0;
			}
		}
		kr = vm_deallocate(self,
			thread_list, (thread_count * 4));

		return (int)(totalTime);
	}

	private struct task_basic_info
	{
		public Int32 suspend_count;
		public Int32 virtual_size;
		public Int32 resident_size;
		public Int64 user_time;
		public Int64 system_time;
		public Int32 policy;
	}

	private struct thread_basic_info
	{
		public Int64 user_time;
		public Int64 system_time;
		public int cpu_usage;
		public int base_priority;
		public int cur_priority;
		public int run_state;
		public int flags;
		public int suspend_count;
		public int sleep_time;
	}
}
