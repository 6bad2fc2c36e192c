/*
 * Stand-in for elravio, the maker's avatar engine (plain stand-in): the exports that RemoteFace calls.
 * generateAvatar writes model.ply (a plain mesh), model.jpg (the input image as texture) and model.json
 * into outputDirPath, and fails when the input image cannot be read.
 */
#include <stdio.h>
#include <string.h>
#include "exports.h"

#define AVATAR_VERSION "1.0.0"
#define ERROR_IMAGE_NOT_READ 1
#define ERROR_OUTPUT_NOT_WRITTEN 2

/* Layout of ElraVioParams in ElraVioNativeMethods.cs */
typedef struct {
    int pipelineType;
    const char *inputImagePath;
    const void *wInputImagePath;
    const char *outputDirPath;
    const char *resourcesJson;
    const char *resourcesJsonFilePath;
    int outputMeshFormat;
    unsigned char saveHaircutsAsPointClouds;
    const void *modelInfo;
    const void *avatarModification;
    const void *additionalTextures;
    const void *haircuts;
    int haircutsNumber;
    const void *blendshapes;
    int blendshapesNumber;
} ElraVioParams;

typedef void (CALL *ReportProgress)(float progressFraction);

static char loggingFile[4096];

static void log_line(const char *what, const char *value)
{
    FILE *log = loggingFile[0] ? fopen(loggingFile, "a") : NULL;
    if (log) {
        fprintf(log, "elravio stand-in: %s %s\n", what, value ? value : "");
        fclose(log);
    }
}

EXPORT int CALL initElraVio(const char *programName, const char *resourcesPath)
{
    log_line("initialized for", programName);
    return 0;
}

EXPORT void CALL setAdvancedLogs(int isAdvanced)
{
}

EXPORT void CALL setLoggingFile(const char *logFile)
{
    snprintf(loggingFile, sizeof loggingFile, "%s", logFile ? logFile : "");
}

EXPORT void CALL getAvatarVersion(unsigned char *buffer, int bufferLength)
{
    snprintf((char *)buffer, (size_t)bufferLength, "%s", AVATAR_VERSION);
}

static int is_image(const unsigned char *magic)
{
    return (magic[0] == 0xFF && magic[1] == 0xD8) /* JPEG */
        || (magic[0] == 0x89 && magic[1] == 'P' && magic[2] == 'N' && magic[3] == 'G')
        || (magic[0] == 'B' && magic[1] == 'M');
}

static FILE *open_output(const char *dir, const char *name)
{
    char path[4096];
    snprintf(path, sizeof path, "%s/%s", dir, name);
    return fopen(path, "wb");
}

/* An octahedron standing in for the head mesh */
static int write_mesh(const char *dir)
{
    static const char *mesh =
        "ply\nformat ascii 1.0\nelement vertex 6\nproperty float x\nproperty float y\nproperty float z\n"
        "element face 8\nproperty list uchar int vertex_indices\nend_header\n"
        "0 1 0\n0 -1 0\n1 0 0\n-1 0 0\n0 0 1\n0 0 -1\n"
        "3 0 4 2\n3 0 2 5\n3 0 5 3\n3 0 3 4\n3 1 2 4\n3 1 5 2\n3 1 3 5\n3 1 4 3\n";
    FILE *out = open_output(dir, "model.ply");
    if (!out) return 0;
    fputs(mesh, out);
    return fclose(out) == 0;
}

EXPORT int CALL generateAvatar(ElraVioParams avatarParams, ReportProgress reportProgressFunc)
{
    unsigned char magic[4] = {0};
    char buffer[8192];
    size_t read;
    FILE *in, *texture, *info;

    log_line("generating avatar from", avatarParams.inputImagePath);
    if (reportProgressFunc) reportProgressFunc(0.0f);
    in = avatarParams.inputImagePath ? fopen(avatarParams.inputImagePath, "rb") : NULL;
    if (!in) return ERROR_IMAGE_NOT_READ;
    if (fread(magic, 1, sizeof magic, in) < sizeof magic || !is_image(magic)) {
        fclose(in);
        return ERROR_IMAGE_NOT_READ;
    }

    rewind(in);
    texture = open_output(avatarParams.outputDirPath, "model.jpg");
    if (!texture) {
        fclose(in);
        return ERROR_OUTPUT_NOT_WRITTEN;
    }
    while ((read = fread(buffer, 1, sizeof buffer, in)) > 0) fwrite(buffer, 1, read, texture);
    fclose(in);
    fclose(texture);
    if (reportProgressFunc) reportProgressFunc(0.5f);

    info = open_output(avatarParams.outputDirPath, "model.json");
    if (!info || !write_mesh(avatarParams.outputDirPath)) {
        if (info) fclose(info);
        return ERROR_OUTPUT_NOT_WRITTEN;
    }
    fprintf(info, "{\"avatar_version\": \"%s\"}\n", AVATAR_VERSION);
    fclose(info);
    if (reportProgressFunc) reportProgressFunc(1.0f);
    return 0;
}
