/* Stand-in for the Windows CE calls the shell makes into coredll.dll (SetSystemPowerState,
 * AudioUpdateFromRegistry) and GpioLib.dll (the Marlin GPIO pins). Each call is appended with its
 * arguments to native-calls.txt in the working directory; nothing else happens.
 * Build: gcc -shared -fPIC -o bin/libcestubs.so cestubs.c
 * Mono finds it through the dllmap in MelbeMex.Transport.CE.Gui.dll.config. */
#include <stdarg.h>
#include <stdio.h>

static void log_call(const char *format, ...)
{
	va_list args;
	FILE *file = fopen("native-calls.txt", "a");
	if (file == NULL)
	{
		return;
	}
	va_start(args, format);
	vfprintf(file, format, args);
	va_end(args);
	fputc('\n', file);
	fclose(file);
}

/* coredll */

int SetSystemPowerState(const char *state, int flags, int options)
{
	log_call("SetSystemPowerState(%s, 0x%08X, 0x%08X)", state == NULL ? "null" : state, flags, options);
	return 0;
}

void AudioUpdateFromRegistry(void)
{
	log_call("AudioUpdateFromRegistry()");
}

/* GpioLib: bool arguments and results are 4-byte Win32 BOOLs */

int SetPinAltFn(int pin, int altFn, int dirOut)
{
	log_call("SetPinAltFn(%d, %d, %d)", pin, altFn, dirOut);
	return 1;
}

void SetPinLevel(int pin, int value)
{
	log_call("SetPinLevel(%d, %d)", pin, value);
}

void SetPinDir(int pin, int value)
{
	log_call("SetPinDir(%d, %d)", pin, value);
}

int GetPinAltFn(int pin)
{
	log_call("GetPinAltFn(%d)", pin);
	return 0;
}

int SetGPIOAltFn(int gpio, int altFn, int dirOut)
{
	log_call("SetGPIOAltFn(%d, %d, %d)", gpio, altFn, dirOut);
	return 1;
}

void SetGPIOLevel(int gpio, int value)
{
	log_call("SetGPIOLevel(%d, %d)", gpio, value);
}

void SetGPIODir(int gpio, int value)
{
	log_call("SetGPIODir(%d, %d)", gpio, value);
}

int GetGPIOAltFn(int gpio)
{
	log_call("GetGPIOAltFn(%d)", gpio);
	return 0;
}
