// Stands in for the Google Play Games plugin's saved games (GooglePlayGames.BasicApi.SavedGame): kept in files under Application.persistentDataPath.
using System;
using System.IO;

namespace GooglePlayGames.BasicApi
{
	public enum DataSource { ReadCacheOrNetwork }
}

namespace GooglePlayGames.BasicApi.Multiplayer
{
	// The game only has `using GooglePlayGames.BasicApi.Multiplayer;`; a namespace needs a type to exist.
	internal class Placeholder { }
}

namespace GooglePlayGames.BasicApi.SavedGame
{
	public enum ConflictResolutionStrategy { UseMostRecentlySaved }
	public enum SavedGameRequestStatus { Success, AuthenticationError, BadInputError }

	public interface ISavedGameMetadata
	{
		string Filename { get; }
	}

	public struct SavedGameMetadataUpdate
	{
		public class Builder
		{
			public SavedGameMetadataUpdate Build() { return new SavedGameMetadataUpdate(); }
		}
	}

	public interface ISavedGameClient
	{
		void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy,
			Action<SavedGameRequestStatus, ISavedGameMetadata> completedCallback);
		void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData,
			Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
		void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback);
	}

	class SavedGameClient : ISavedGameClient
	{
		readonly Func<string> m_account;
		public SavedGameClient(Func<string> account) { m_account = account; }

		class Metadata : ISavedGameMetadata
		{
			public string Filename { get; set; }
			public string Path;
		}

		/// <summary>
		/// The source and strategy are ignored and no file is read or made: Success comes at once,
		/// before the call returns, with a path in the account's folder, while the plugin opens the
		/// snapshot over the network and calls back later.
		/// </summary>
		public void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy,
			Action<SavedGameRequestStatus, ISavedGameMetadata> completedCallback)
		{
			string account = m_account();
			if (account == null) { completedCallback(SavedGameRequestStatus.AuthenticationError, null); return; }
			if (string.IsNullOrEmpty(filename)) { completedCallback(SavedGameRequestStatus.BadInputError, null); return; }
			string dir = Path.Combine(UnityEngine.Application.persistentDataPath, "PlayGamesSaves", Safe(account));
			completedCallback(SavedGameRequestStatus.Success, new Metadata { Filename = filename, Path = Path.Combine(dir, Safe(filename)) });
		}

		/// <summary>
		/// updateForMetadata is ignored, so no description or play time is kept; only the bytes
		/// reach the file.
		/// </summary>
		public void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData,
			Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
		{
			var m = metadata as Metadata;
			if (m == null || updatedBinaryData == null) { callback(SavedGameRequestStatus.BadInputError, metadata); return; }
			Directory.CreateDirectory(Path.GetDirectoryName(m.Path));
			File.WriteAllBytes(m.Path, updatedBinaryData);
			callback(SavedGameRequestStatus.Success, m);
		}

		public void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback)
		{
			var m = metadata as Metadata;
			if (m == null) { completedCallback(SavedGameRequestStatus.BadInputError, null); return; }
			completedCallback(SavedGameRequestStatus.Success, File.Exists(m.Path) ? File.ReadAllBytes(m.Path) : new byte[0]);
		}

		static string Safe(string name)
		{
			foreach (char c in Path.GetInvalidFileNameChars())
				name = name.Replace(c, '_');
			return name;
		}
	}
}
