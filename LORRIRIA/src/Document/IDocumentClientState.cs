namespace LORRIRIA.Document {
    /// <summary>
    /// State that a document client saves and is given back.
    /// </summary>
    internal interface IDocumentClientState {
    }
}
