/* Stand-ins for the maker's native libraries: how their functions are exported. */
#ifndef STAND_IN_EXPORTS_H
#define STAND_IN_EXPORTS_H

#ifdef _WIN32
#define EXPORT __declspec(dllexport)
#define CALL __stdcall
#else
#define EXPORT __attribute__((visibility("default")))
#define CALL
#endif

#endif
