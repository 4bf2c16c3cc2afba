/*
 * Digest hashing algorithm choices, with MD5 as the zero default.
 */
namespace RobHttpLib.DRAVEVIO.Robotics.Client.Impl.DigestClient
{
    public enum Algorithm {MD5 = 0, MD5sess = 1};
}
