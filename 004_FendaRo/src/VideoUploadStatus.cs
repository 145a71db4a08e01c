/*
 * Lists the three states of a video upload: uploading, uploaded and failed.
 */
namespace FendaRo
{
    public enum VideoUploadStatus
    {
        UPLOADING,
        UPLOADED,
        FAILED
    }
}
