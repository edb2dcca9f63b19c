using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace ZenviNia.Ifc
{
	/// <summary>Settings for the entities a factory makes.</summary>
	public class FactoryOptions
	{
		/// <summary>Plane angles in radians (else in degrees) in the units a new project gets.</summary>
		public bool AngleUnitsInRadians { get; set; } = true;
	}

	/// <summary>How FactoryIfc.Duplicate copies an entity into a database.</summary>
	public partial class DuplicateOptions
	{
		internal double mTolerance;
		/// <summary>Also copy what the entity aggregates, nests or contains.</summary>
		public bool DuplicateDownstream { get; set; } = true;
		/// <summary>Also copy the object the entity is a part of, and make the copy a part of it.</summary>
		public bool DuplicateHost { get; set; } = false;
		/// <summary>Also copy layers and styles.</summary>
		public bool DuplicatePresentationStyling { get; set; } = true;
		/// <summary>Let identical geometry share one copy.</summary>
		public bool CommonGeometry { get; set; } = true;

		public DuplicateOptions(double tolerance) { mTolerance = tolerance; }
		public DuplicateOptions(DuplicateOptions options)
		{
			mTolerance = options.mTolerance;
			DuplicateDownstream = options.DuplicateDownstream;
			DuplicateHost = options.DuplicateHost;
			DuplicatePresentationStyling = options.DuplicatePresentationStyling;
			CommonGeometry = options.CommonGeometry;
		}
	}

	/// <summary>
	/// Makes entities in its database: copies of entities of any database (through each class's
	/// copy constructor (DatabaseIfc, X, DuplicateOptions), found by reflection), and the shared
	/// standard ones (units, owner history).
	/// </summary>
	public partial class FactoryIfc
	{
		internal DatabaseIfc mDatabase;
		internal FactoryOptions mOptions = new FactoryOptions();
		/// <summary>Source entity to its copy in this database.</summary>
		internal Dictionary<BaseClassIfc, BaseClassIfc> mDuplicateMapping = new Dictionary<BaseClassIfc, BaseClassIfc>();
		readonly HashSet<BaseClassIfc> mReusing = new HashSet<BaseClassIfc>();
		readonly Dictionary<string, IfcSIUnit> mSIUnits = new Dictionary<string, IfcSIUnit>();
		readonly Dictionary<IfcConversionBasedUnit.CommonUnitName, IfcConversionBasedUnit> mConversionUnits = new Dictionary<IfcConversionBasedUnit.CommonUnitName, IfcConversionBasedUnit>();
		IfcOwnerHistory mOwnerHistoryAdded;
		IfcPersonAndOrganization mOwningUser;
		IfcApplication mOwningApplication;
		IfcOrganization mOrganization;

		internal FactoryIfc(DatabaseIfc db) { mDatabase = db; }

		#region Duplicate
		public T Duplicate<T>(T entity) where T : IBaseClassIfc { return Duplicate(entity, new DuplicateOptions(mDatabase.Tolerance)); }
		/// <summary>
		/// The entity's copy in this database: the one made before, else the instance the entity's
		/// DuplicateOrReuse gives, else a new copy. Null for null.
		/// </summary>
		public T Duplicate<T>(T entity, DuplicateOptions options) where T : IBaseClassIfc
		{
			BaseClassIfc source = entity as BaseClassIfc;
			if (source == null)
				return default(T);
			if (options == null)
				options = new DuplicateOptions(mDatabase.Tolerance);
			if (mDuplicateMapping.TryGetValue(source, out BaseClassIfc existing))
				return existing is T t ? t : default(T);
			if (mReusing.Add(source))
			{
				try
				{
					BaseClassIfc reused = source.DuplicateOrReuse(mDatabase, options);
					if (reused != null)
					{
						mDuplicateMapping[source] = reused;
						return reused is T r ? r : default(T);
					}
				}
				finally { mReusing.Remove(source); }
			}
			return DuplicateWorker(entity, options);
		}
		/// <summary>A new copy made by the entity's copy constructor.</summary>
		public T DuplicateWorker<T>(T entity, DuplicateOptions options) where T : IBaseClassIfc
		{
			BaseClassIfc source = entity as BaseClassIfc;
			if (source == null)
				return default(T);
			Type type = source.GetType();
			ConstructorInfo constructor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(DatabaseIfc), type, typeof(DuplicateOptions) }, null);
			if (constructor == null)
				throw new InvalidOperationException(type.Name + " has no copy constructor (DatabaseIfc, " + type.Name + ", DuplicateOptions)");
			try
			{
				return constructor.Invoke(new object[] { mDatabase, source, options ?? new DuplicateOptions(mDatabase.Tolerance) }) is T t ? t : default(T);
			}
			catch (TargetInvocationException e) when (e.InnerException != null)
			{
				ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				throw;
			}
		}
		/// <summary>
		/// A new copy even when the entity was copied here before; a rooted copy gets globalId, or
		/// a new GlobalId when that is empty.
		/// </summary>
		public T ForcedDuplicate<T>(T entity, DuplicateOptions options, string globalId) where T : IBaseClassIfc
		{
			BaseClassIfc source = entity as BaseClassIfc;
			if (source == null)
				return default(T);
			mDuplicateMapping.TryGetValue(source, out BaseClassIfc previous);
			T result = DuplicateWorker(entity, options);
			if (previous != null)
				mDuplicateMapping[source] = previous;
			else
				mDuplicateMapping.Remove(source);
			if (result is IfcRoot root)
				root.GlobalId = string.IsNullOrEmpty(globalId) ? ParserIfc.NewGlobalId() : globalId;
			return result;
		}
		#endregion

		#region Standard entities
		/// <summary>The metre.</summary>
		public IfcSIUnit SILength { get { return SIUnit(IfcUnitEnum.LENGTHUNIT, IfcSIPrefix.NONE, IfcSIUnitName.METRE); } }
		/// <summary>An SI unit, made once per database.</summary>
		public IfcSIUnit SIUnit(IfcUnitEnum unitType, IfcSIPrefix prefix, IfcSIUnitName name)
		{
			string key = unitType + "|" + prefix + "|" + name;
			if (!mSIUnits.TryGetValue(key, out IfcSIUnit unit))
				mSIUnits[key] = unit = new IfcSIUnit(mDatabase, unitType, prefix, name);
			return unit;
		}
		/// <summary>A customary unit defined in SI units, made once per database.</summary>
		public IfcConversionBasedUnit ConversionUnit(IfcConversionBasedUnit.CommonUnitName name)
		{
			if (!mConversionUnits.TryGetValue(name, out IfcConversionBasedUnit unit))
				mConversionUnits[name] = unit = new IfcConversionBasedUnit(mDatabase, name);
			return unit;
		}
		/// <summary>The owner history of what is made in a generated model: made now, by the user with this application.</summary>
		internal IfcOwnerHistory OwnerHistoryAdded
		{
			get { return mOwnerHistoryAdded ?? (mOwnerHistoryAdded = new IfcOwnerHistory(mDatabase, IfcChangeActionEnum.ADDED)); }
		}
		/// <summary>The user (by login name) in this assembly's organisation.</summary>
		internal IfcPersonAndOrganization OwningUser
		{
			get { return mOwningUser ?? (mOwningUser = new IfcPersonAndOrganization(new IfcPerson(mDatabase, Environment.UserName), Organization)); }
		}
		/// <summary>This assembly, as the application.</summary>
		internal IfcApplication OwningApplication
		{
			get
			{
				if (mOwningApplication == null)
				{
					Assembly assembly = typeof(FactoryIfc).Assembly;
					string title = assembly.GetCustomAttribute<AssemblyTitleAttribute>()?.Title ?? assembly.GetName().Name;
					mOwningApplication = new IfcApplication(Organization, assembly.GetName().Version.ToString(), title, assembly.GetName().Name);
				}
				return mOwningApplication;
			}
		}
		IfcOrganization Organization
		{
			get { return mOrganization ?? (mOrganization = new IfcOrganization(mDatabase, typeof(FactoryIfc).Assembly.GetCustomAttribute<AssemblyCompanyAttribute>()?.Company ?? "")); }
		}
		#endregion
	}
}
