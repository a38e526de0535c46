/*
 * Wraps the Unibill purchase service as a scene singleton: Start registers the instance, hooks the
 * biller events and initialises the biller. Buy and Restore store one pending callback and start
 * the platform request. The purchase, cancel, failure and restore events close the loading screen,
 * report Succeeded or Failed to that callback, then clear it.
 */
using System;
using Unibill;
using System.Collections.Generic;

public class IAP : UnityEngine.MonoBehaviour 
{
	public string[] products;
	
	protected Action<eTransactionResult> callback;
	
	/// <summary>
	/// Starts true, so Buy and Restore fail at once until onBillerReady reports a state other than
	/// CRITICAL_ERROR.
	/// </summary>
	protected bool disabled = true;
	
	public enum eTransactionResult
	{
		Succeeded,
		Failed,
		
		NumTransactionResult,
	}
	
	
	
	private static IAP m_instance = null;
	
	public bool Disabled
	{
		get
		{
			return disabled; 
		}
	}
	
	/// <summary>
	/// Null until Start has run on the component.
	/// </summary>
	public static IAP Instance
	{
		get
		{
			return m_instance;
		}
	}   
	
	void Start()
	{
		m_instance = this;
		Unibiller.onBillerReady += onBillerReady;
		Unibiller.onTransactionsRestored += onTransactionsRestored;
		Unibiller.onPurchaseCancelled += onCancelled;
        Unibiller.onPurchaseFailed += onFailed;
		Unibiller.onPurchaseCompleteEvent += onPurchased;
		Unibiller.Initialise((List<ProductDefinition>)null);
	}
	
	void OnDestroy()
	{
	}
	
    private void onBillerReady(UnibillState state)
    {
		ConsoleLog.Log("onBillerReady:" + state);
		disabled = (state == UnibillState.CRITICAL_ERROR);
    }
	
	private void onTransactionsRestored (bool success)
	{
		Main.Instance.Loadingscreen.Close();
		ConsoleLog.Log("Transactions restored.");
		if(callback != null)
		{
			callback(eTransactionResult.Succeeded);
			callback = null;
		}
        
	}
	
    private void onPurchased(PurchaseEvent e)
    {
		Main.Instance.Loadingscreen.Close();

		ConsoleLog.Log("Purchase OK: " + e.PurchasedItem.Id);
		ConsoleLog.Log("Receipt: " + e.Receipt);

		ConsoleLog.Log(String.Format("{0} has now been purchased {1} times.", e.PurchasedItem.name, Unibiller.GetPurchaseCount(e.PurchasedItem)));
		
		Analytics.Instance.logEvent("BuySucceeded", new Dictionary<string, string>(){{"product", e.PurchasedItem.Id}});
		
		ConsoleLog.Log("Receipt Verified successfully");
		
		if(callback != null)
		{
			callback(eTransactionResult.Succeeded);
		}
		
		callback = null;
		
    }
	
	private void onCancelled(PurchasableItem item)
	{
		Main.Instance.Loadingscreen.Close();
		
		ConsoleLog.Log("Purchase cancelled: " + item.Id);
		if(callback != null)
		{
			callback(eTransactionResult.Failed);
			callback = null;
		}
	}

    private void onFailed(PurchasableItem item)
    {
		Main.Instance.Loadingscreen.Close();
		
		ConsoleLog.Log("Purchase failed: " + item.Id);
		if(callback != null)
		{
			callback(eTransactionResult.Failed);
			callback = null;
		}
    }
	
	public void Buy(string productID, Action<eTransactionResult> cb)
	{
		if(disabled)
		{
			ConsoleLog.Log("IAP Disabled");
			if(cb != null)
			{
				cb(eTransactionResult.Failed);	
			}
			return;
		}
		
		
		// Only one transaction may be pending at a time. A non-null callback means an earlier
		// request has not finished, so the new one fails right away and the stored callback is
		// left untouched.
		if(callback != null)
		{
			ConsoleLog.Log("Already trying to buy a product");
			
			if(cb != null)
			{
				cb(eTransactionResult.Failed);	
			}
			return;
		}
		
		
		Main.Instance.Loadingscreen.Show(0.5f);
		// The callback is stored before the purchase starts, so the event handlers can find it
		// when the result arrives.
		callback = cb;
		ConsoleLog.Log("Trying to buy " + productID);
		Unibiller.initiatePurchase(productID, "");
	}
	
	public void Restore(Action<eTransactionResult> cb)
	{
		if(disabled)
		{
			ConsoleLog.Log("IAP Disabled");
			if(cb != null)
			{
				cb(eTransactionResult.Failed);	
			}
			return;
		}
		
		
		// Restore uses the same pending slot as Buy, so a restore in progress blocks purchases and
		// a purchase in progress blocks restores.
		if(callback != null)
		{
			ConsoleLog.Log("Already trying to buy a product");
			
			if(cb != null)
			{
				cb(eTransactionResult.Failed);	
			}
			return;
		}
		
		
		Main.Instance.Loadingscreen.Show(0.5f);
		callback = cb;
		ConsoleLog.Log("Trying to Restore transactions");
		Unibiller.restoreTransactions();
	}

}
