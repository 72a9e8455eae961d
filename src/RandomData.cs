/*
 * The random bytes that the social servers and the client share. ServerOptions copies the first
 * 100 bytes and derives the request salts and keys from them. Like the save manager's random
 * data, the bytes here are a placeholder.
 */
public static class RandomData {
	public static byte[] randomData = new byte[100];
}
