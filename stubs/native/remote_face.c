/*
 * Stand-in for remote_face, the maker's virtual camera (plain stand-in): the exports that RemoteFace calls.
 * It lists a stand-in webcam, the virtual camera and a stand-in microphone; a stream runs until it is
 * stopped, then reports that it finished.
 */
#include <string.h>
#include "exports.h"

typedef void (CALL *StreamingFinishedCallback)(unsigned char isError);

enum { REMOTE_FACE_HW_OK = 0 };

static int streaming;
static StreamingFinishedCallback streamingFinished;

/* Writes the names, joined by ';', as UTF-16 (little endian) with a terminating zero; returns their count. */
static int write_names(unsigned char *buffer, int bufferLength, const char *names)
{
    int count = 1, i, length = (int)strlen(names);
    for (i = 0; i < length && 2 * i + 3 < bufferLength; i++) {
        buffer[2 * i] = (unsigned char)names[i];
        buffer[2 * i + 1] = 0;
        count += names[i] == ';';
    }
    if (bufferLength >= 2) buffer[2 * i] = buffer[2 * i + 1] = 0;
    return count;
}

EXPORT int CALL remoteFace_Initialize(const char *resourcesPath)
{
    return 0;
}

EXPORT void CALL remoteFace_StopVideoStream(void)
{
    if (streaming) {
        streaming = 0;
        if (streamingFinished) streamingFinished(0);
    }
}

EXPORT void CALL remoteFace_Release(void)
{
    remoteFace_StopVideoStream();
}

EXPORT int CALL remoteFace_GetAvailableWebCams(unsigned char *buffer, int bufferLength)
{
    return write_names(buffer, bufferLength, "Stand-in Webcam;RemoteFace Camera");
}

EXPORT int CALL remoteFace_GetAvailableMicrophones(unsigned char *buffer, int bufferLength)
{
    return write_names(buffer, bufferLength, "Stand-in Microphone");
}

EXPORT void CALL remoteFace_StartVideoStream(const char *modelDirectory, const char *webCameraName,
                                             const char *microphoneName, unsigned char withVCam,
                                             StreamingFinishedCallback cb)
{
    remoteFace_StopVideoStream();
    streamingFinished = cb;
    streaming = 1;
}

EXPORT int CALL remoteFace_CheckHardwareSupported(void)
{
    return REMOTE_FACE_HW_OK;
}
