// The game's callback delegates, with the signatures their callers invoke.

/// <summary>
/// Called when the store overlay closes; true when something was bought.
/// </summary>
public delegate void UIStoreScreenCallback(bool ok);

public delegate void ConfirmationDialogCallback(bool yes);

public delegate void InfoDialogCallback();

public delegate void PromoCodeValidationCallback(PromoCodeResult result);

public delegate void MigrationCallback(bool ok);

public delegate void TestConnectivityAsyncCallback(bool ok);
