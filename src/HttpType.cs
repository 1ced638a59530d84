/// <summary>
/// Body kind of a received packet, from its Content-Type: application/zip or application/binary.
/// </summary>
enum HttpType
{
    PackedBinary,
    UnpackedBinary
}
