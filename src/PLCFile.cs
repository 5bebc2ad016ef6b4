/*
 * Pairs a PLC file type with its path as a plain value.
 */
namespace Communications;

public struct PLCFile {
    public PLCFileType Type;
    public string Path;

    public PLCFile(PLCFileType type, string path) {
        Type = type;
        Path = path;
    }
}
