/*
 * Logs the success flag passed to its private transactions-restored callback.
 */
using UnityEngine;

public class AppleRestoreTransactions : MonoBehaviour
{

	public void RestoreTransactions()
	{
	}
	
	
	private void OnTransactionsRestored( bool success )
	{
		Debug.Log( "Transactions restored " + success );
	}

}
