/*
 * Keeps a per-session list of visited page URLs under one session key, so a page can send the user
 * back to where they came from. Pages call Track on each request to add to the list, leave it
 * alone, or cut it back. GetPreviousPage or NavigateBack then pops entries to find the target, and
 * RemoveFromHistory drops the current page.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.SessionState;

namespace BraroRia.ProjectTracking
{
	/// <summary>
	/// Keeps the history of visited pages in the session to allow navigating back.
	/// </summary>
	public class PageNavigator
	{
		protected static ArrayList GetPageHistory( HttpSessionState Session )
		{
			if ( Session[ "BraroRia.ProjectTracking.PageNavigator" ] == null ) 
				return null;
			else
				return (ArrayList)Session[ "BraroRia.ProjectTracking.PageNavigator" ];
		}
		protected static void SetPageHistory( HttpSessionState Session , ArrayList PageHistory )
		{
			Session[ "BraroRia.ProjectTracking.PageNavigator" ] =  PageHistory;
		}

		public static bool HasPageHistory
		{
			get
			{
				ArrayList PageHistory = GetPageHistory( HttpContext.Current.Session );
				if ( ( PageHistory == null ) || ( PageHistory.Count == 0 ) )
					return false;
				else
					return true;
			}
		}

		public PageNavigator()
		{
		}
		public static void Track( HttpRequest Request , HttpSessionState Session )
		{
			ArrayList PageHistory = GetPageHistory( Session );
			try
			{
				// first time
				if ( ( PageHistory == null ) || ( PageHistory.Count == 0 ) )
				{
					// On a first visit a new list holding only the current URL is made, and the
					// finally block still stores it in the session.
					PageHistory = new ArrayList();
					PageHistory.Add( Request.Url );
					return;
				}
				// stepping to last one...
				else if ( ( (Uri)( PageHistory[ PageHistory.Count - 1 ] ) ).PathAndQuery == Request.Url.PathAndQuery )
				{
					return;
				}
				// stepping back...
				else
				{
					// A URL already in the list means the user went back, so everything after its
					// latest occurrence is cut off. For example, history A, B, C with a request
					// for B leaves A, B, while a request for D gives A, B, C, D.
					for ( int i = PageHistory.Count - 1; (PageHistory.Count > 0) && ( i >= 0 ); i-- )
					{
						Uri hist = (Uri)PageHistory[ i ];

						if ( Request.Url == hist )
						{
							PageHistory.RemoveRange( i + 1, PageHistory.Count - ( i + 1 ) );
							return;
						}
					}
					// Special case: this page does not exists yet in the PageHistory, 
					// so a simple Add() will suffice
					PageHistory.Add( Request.Url );
				}
			}
			finally
			{
				SetPageHistory( Session, PageHistory );
			}
		}
		public static string GetPreviousPage()
		{
			ArrayList PageHistory = GetPageHistory( HttpContext.Current.Session );

			// Response.Redirect ends the response here by default, so the lines below are not
			// reached when there is no history.
			if ( ( PageHistory == null ) || ( PageHistory.Count == 0 ) )
				HttpContext.Current.Response.Redirect("~");
			

			Uri PreviousPage = (Uri)PageHistory[ PageHistory.Count - 1 ];

			PageHistory.RemoveAt( PageHistory.Count - 1 );


			// The last entry is usually the current page, recorded by Track, so it is skipped and
			// the one before it is returned. For example, history A, B while on page B returns A
			// and leaves the list empty.
			if ( PreviousPage.PathAndQuery == HttpContext.Current.Request.Url.PathAndQuery )
			{
				if ( PageHistory.Count == 0 )
					return HttpContext.Current.Request.ApplicationPath;
				
				PreviousPage = (Uri)PageHistory[ PageHistory.Count - 1 ];

				PageHistory.RemoveAt( PageHistory.Count - 1 );
			}
			return PreviousPage.PathAndQuery;
		}
		public static void NavigateBack()
		{
			HttpContext.Current.Response.Redirect( GetPreviousPage() );
		}
		public static void RemoveFromHistory( HttpRequest Request , HttpSessionState Session )
		{
			ArrayList PageHistory = GetPageHistory( Session );
			if ( ( PageHistory == null ) || ( PageHistory.Count == 0 ) )
				return;
			try
			{
				// remove every occurrence of the current page
				for ( int i = PageHistory.Count - 1; (PageHistory.Count > 0) && ( i >= 0 ); i-- )
				{
					Uri hist = (Uri)PageHistory[ i ];
					if ( Request.Url == hist )
					{
						// Walking from the end keeps the remaining indexes valid after each
						// removal.
						PageHistory.RemoveAt( i );
					}
				}			
			}
			finally
			{
				SetPageHistory( Session, PageHistory );
			}
		}
	}
}
