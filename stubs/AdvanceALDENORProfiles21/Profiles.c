/* Plain stand-in for the native profile library of the steel-detailing application
 * (AdvanceALDENORProfiles21_64.dll, called by Autodesk.AdvanceSteelLink.Application Utils/NativeMethods.cs), which cannot be had.
 * That library answers from the steel-detailing application's profile catalogue, which is not
 * here either: no profile is known, so each call returns 0 and leaves the values it was handed
 * (0 from its callers) as they are. Built by Autodesk.AdvanceSteelLink.Application's project into
 * libAdvanceALDENORProfiles21_64.so, the name Mono looks for beside the add-in. */
#include <wchar.h>

int GetProfileInformation(const wchar_t *profile, double *deltaX, double *deltaY, double *profileHeight, double *profileWidth)
{
    return 0;
}

int getRefOffsets(const wchar_t *profile, int refAxis, double *offsetX, double *offsetY)
{
    return 0;
}
