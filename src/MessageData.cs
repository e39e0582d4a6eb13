/*
 * Holds one message's speaker, text and read state, and writes them to a save stream in the order
 * Load reads them back.
 */
using System.IO;

public class MessageData {
	public string name = string.Empty;
	public string message = string.Empty;
	public bool alreadyRead;

	public void Save (BinaryWriter bw) {
		bw.Write (name ?? string.Empty);
		bw.Write (message);
		bw.Write (alreadyRead);
	}

	public void Load (BinaryReader br) {
		name = br.ReadString ();
		message = br.ReadString ();
		alreadyRead = br.ReadBoolean ();
	}
}
