/*
 * Exposes the trial and license state of one LicenseStore as methods and properties. The
 * constructor sets the trial length and the product GUID, converted to text, before the store is
 * stored. Refresh initialises the license and regenerates the user and license IDs, while Flush
 * regenerates only the license ID. Reset closes and clears the root key, so a later Dispose finds
 * it null and skips the close.
 */
using System;
using Microsoft.Win32;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Management;

public class LicenseManager : IDisposable
{
	#region Private data

	private readonly LicenseStore store;

	#endregion

	public LicenseManager(Int32 nTrialDaysCount, Guid productGUID)
	{
		LicenseStore validator = new LicenseStore();
		validator.SetTrialDaysCount(nTrialDaysCount);
		validator.SetProductGUID(LicenseStore.GuidToString(productGUID));
		store = validator;
	}

	public void Refresh()
	{
		store.InitLicense();
		store.GenerateUserID();
		store.GenerateLicenseID();
	}

	public void Flush()
	{
		store.GenerateLicenseID();
	}

	public void Reset()
	{
		// Create a fresh license
		store.SetExtendibility(false);
		store.SetRequestedFeatures(false);
		store.SetSuperFeature(false);
		store.SetWasSuperFeatureRequested(false);
		store.SetExpirationDate(RegistryStore.GetCurrentTime());
		// The trial end is counted from the expiration date just set to now; for example, a 30-day
		// count set today gives a trial end 30 days from now.
		store.SetTrialEndDate(store.GetExpirationDate().AddDays(store.GetTrialDaysCount()));
		store.SetLastKnownTime(RegistryStore.GetCurrentTime());
		store.SetEdition(LicenseEdition.Trial);
		store.SetDaysLeft(store.GetTrialDaysCount());
		// Stored keys are deleted only after the values above are reset, and then the root key is
		// closed and set to null.
		store.DeleteKeys();
		store.GetRootKey().Close();
		((RegistryStore)store).SetRootKey((RegistryKey)null);
	}

	public void Dispose()
	{
		if (store.GetRootKey() != null)
		{
			store.GetRootKey().Close();
		}
	}

	public DateTime ExpiryDate
	{
		get
		{
			return store.GetExpirationDate();
		}
		set
		{
			store.SetExpirationDate(value);
			// Last known time only moves forward: an expiry later than it advances it to that
			// date, and an earlier expiry leaves it unchanged.
			if (store.GetLastKnownTime() < store.GetExpirationDate())
			{
				store.SetLastKnownTime(store.GetExpirationDate());
			}
		}
	}

	public Boolean IsValid
	{
		get
		{
			return store.IsLicenseValid();
		}
	}

	public Boolean IsLocked
	{
		get
		{
			return store.GetRequestedFeatures();
		}
		set
		{
			store.SetRequestedFeatures(value);
		}
	}

	public Int32 DaysRemaining
	{
		get
		{
			return store.GetTrialDaysCount();
		}
	}

	public Int32 RunCount
	{
		get
		{
			return store.GetRunCount();
		}
	}

	public DateTime StartDate
	{
		get
		{
			return store.GetInitialDate();
		}
	}

	public Boolean IsExpired
	{
		get
		{
			return store.IsLicenseExpired();
		}
	}

	public Boolean IsTrial
	{
		get
		{
			return store.IsTrialLicense();
		}
	}

	public DateTime LastCheckDate
	{
		get
		{
			return store.GetLastKnownTime();
		}
	}

	public LicenseEdition Edition
	{
		get
		{
			return store.GetEdition();
		}
	}

	public Int64 Token
	{
		get
		{
			return store.GetTimeout();
		}
		set
		{
			((RegistryStore)store).SetTimeout(value);
		}
	}
}
