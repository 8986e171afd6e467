using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
namespace VdcDorvavia
{
	/// <summary>
	/// Sorting of a list.
	/// </summary>	
	public class MultiPropertyComparer<T> : IComparer<T> 
	{
		/// <summary>
		/// List of properties to sort on
		/// </summary>
		private List<SortProperty> _properties;	
		
		public bool ExcludeTimeFromDate { get;set;}
		
		public MultiPropertyComparer(List<SortProperty> properties)
		{
			_properties = properties;
			ExcludeTimeFromDate=false;
		}
		/// <summary>
		/// Properties are compared in list order. The first non-zero result decides, and later ones
		/// only break ties. An empty list makes all items equal.
		/// </summary>
		public int Compare(T x, T y)
		{	
			//Comparer object for comparing values.
			ValueComparer comparer=new ValueComparer(ExcludeTimeFromDate);
			//Iterate through all the properties and compare on them
			for (int i = 0; i < _properties.Count; i++)
			{								
				SortProperty sortprop = _properties[i];
   				PropertyDescriptor prop = sortprop.PropDescriptor;
   				SortOrder order=sortprop.Order;
				object value1 = getValue(x, prop);
				object value2 = getValue(y, prop);
				int result = comparer.CompareValues(value1, value2, order);
				if (result != 0)
					return result;
			}
			return 0;
		}
		
		private object getValue(Object obj, PropertyDescriptor propdesc)
		{			
				return propdesc.GetValue(obj);
		}
	}
	
	/// <summary>
	/// Is used for sorting on different types.
	/// </summary>
	public class ValueComparer
	{
		public bool ExcludeTimeFromDate { get;set;}

		public ValueComparer()
		{
		}
		
		public ValueComparer(bool excludeTimeFromDate)
		{
			ExcludeTimeFromDate=excludeTimeFromDate;
		}
		/// <summary>
		/// Compare two object with a given ordering
		/// </summary>
		/// <param name="value1"></param>
		/// <param name="value2"></param>
		/// <param name="order"></param>
		/// <returns></returns>
		public int CompareValues(object value1, object value2, SortOrder order)
		{
			int result=0;
			//A null value sorts before any other value.
			if (value1==null || value2==null)
			{
				// Gives -1 when only value1 is null, 1 when only value2 is null and 0 when both
				// are. DESC reverses this and puts nulls last.
				result=(value1==null ? 0 : 1)-(value2==null ? 0 : 1);
			}
			//Check if the datatypes are the same.
			else if (value1.GetType()!=value2.GetType()) 
			{
				// Mixed types fall back to text order. For example, 10 against "9" puts 10 first
				// because "1" sorts before "9".
				result=value1.ToString().CompareTo(value2.ToString());
			}
			//Compare strings
			else if (value1 is string)
			{
				// string.CompareTo uses the current culture.
				result=(value1 as string).CompareTo(value2 as string);
			}
			//Commpare Integers
			else if (value1 is int)
			{
				result=((int) value1).CompareTo((int) value2);
			}
			//Compare doubles
			else if (value1 is double)
			{
				result=((double) value1).CompareTo((double) value2);
			}
			//Compare dates
			else if (value1 is DateTime)
			{
				// Comparing only the date part lets values on the same day tie, so the next
				// property decides.
				if (ExcludeTimeFromDate==true)
				{
					DateTime date1=((DateTime)value1).Date;
					DateTime date2=((DateTime)value2).Date;
					result=date1.CompareTo(date2);
				}
				else
				{
					result=((DateTime) value1).CompareTo((DateTime) value2);
				}
			}
			else
			{
				// Types not handled above, such as long or decimal, compare as text.
				result=value1.ToString().CompareTo(value2.ToString());
			}
						
			//Include the sortorder on the comparison
			if (order==SortOrder.DESC)
				result=-result;	
			return result;	
		}		
	}
	
	/// <summary>
	/// Order of sorting on a property.
	/// </summary>
	public enum SortOrder
	{
		ASC,
		DESC
	}
	
	public class SortProperty
	{
		public SortProperty()
		{			
		}
		
		public SortProperty(PropertyDescriptor propDescriptor, SortOrder order)
		{
			this.PropDescriptor=propDescriptor;
			this.Order=order;
		}
		
		public PropertyDescriptor PropDescriptor { get;set;}
		
		public SortOrder Order { get;set;}
	}	
}
