/*
 * Lets a document part restore itself from, and capture, a saved state object.
 */
namespace LORRIRIA.Document {
    internal interface IDocumentClient {
        void LoadSate(IDocumentClientState state);
        IDocumentClientState SaveState();
    }
}
