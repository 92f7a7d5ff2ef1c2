// Stand-in for the C runtime start and stop of the original mixed native and managed build.
// There is no native code in this library, so both members do nothing.
namespace LibManagedXPSWrapper
{
    public class Library
    {
        public static void __crt_dll_initialize()
        {
        }

        public static void __crt_dll_terminate()
        {
        }
    }
}
