using System.Windows.Input;

namespace Fennovan.JalsaVel.Reader
{
    public interface IKeyProcessor
    {
        /// <summary>
        /// Process the key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>true if the text is processed.</returns>
        bool ProcessKey(Key key);
    }
}
