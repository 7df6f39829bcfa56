/*
 * Keeps the tag list for each content item and the site-wide tag set, reading through the cache
 * before the repository and updating the cache after writes. Every list that is stored, compared
 * or formatted first goes through Clean, which trims, drops blanks and sorts. Site-wide removals
 * and renames clear the whole Taxonomy cache region because they can affect many cached lists.
 * Plugins may replace the top-tag results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Sysazo.Core.Caching;
using Sysazo.Core.Helpers;
using Sysazo.Core.Model;
using Sysazo.Core.Plugins;
using Sysazo.Core.Repositories;

namespace Sysazo.Core.Services
{
	public class TagService
	{
		#region Injected Services

		private readonly CacheService _cacheService;
		private readonly PluginService _pluginService;

		private readonly ITagRepository _tagRepository;

		#endregion

		#region Constructors

		public TagService( ITagRepository tagRepository, CacheService cacheService, PluginService pluginService )
		{
			_tagRepository = tagRepository;

			_cacheService = cacheService;
			_pluginService = pluginService;
		}

		#endregion

		#region Logging

		private static readonly ILog _log = LogManager.GetLogger( System.Reflection.MethodBase.GetCurrentMethod().DeclaringType );

		#endregion

		#region Content Tags

		public IList<string> Get( Content content )
		{
			// A null from the cache counts as a miss; the repository result is then cached, so the
			// next call is served from the cache.
			IList<string> tags = _cacheService.OnTagsLoad( content );
			if ( tags == null ) {
				tags = _tagRepository.Get( content );
				_cacheService.OnTagsLoaded( content, tags );
			}

			return tags;
		}

		public void Set( Content content, IList<string> tags )
		{
			// After cleaning, blank entries are gone, so the check below can only fail on a tag
			// that contains a comma, such as "a,b".
			tags = Clean( tags );

			if ( tags.FirstOrDefault( x => !IsValid( x ) ) != null ) {
				throw new ArgumentException( "One or more of the tags are invalid", "tags" );
			}

			_tagRepository.Set( content, tags );
			// The cache receives the cleaned list, which matches what the repository now holds.
			_cacheService.OnTagsLoaded( content, tags );
		}

		#endregion

		#region Overall Tags

		public void Remove( int languageID, string name )
		{
			if ( String.IsNullOrEmpty( name ) ) {
				throw new ArgumentNullException( "name" );
			}

			_tagRepository.Remove( languageID, name.Trim() );

			_cacheService.Clear( CacheRegion.Taxonomy );
		}

		public void Rename( int languageID, string oldName, string newName )
		{
			if ( String.IsNullOrEmpty( oldName ) ) {
				throw new ArgumentNullException( "oldName" );
			}

			if ( String.IsNullOrEmpty( newName ) ) {
				throw new ArgumentNullException( "newName" );
			}

			_tagRepository.Rename( languageID, oldName.Trim(), newName.Trim() );

			_cacheService.Clear( CacheRegion.Taxonomy );
		}

		public IList<Tag> GetTopTags( int? count )
		{
			return GetTopTags( null, null, null, count );
		}

		public IList<Tag> GetTopTags( int contentID, int? count )
		{
			return GetTopTags( contentID, null, null, count );
		}

		public IList<Tag> GetTopTags( int? contentID, int? languageID, IList<ContentType> contentTypes, int? count )
		{
			IList<Tag> tags = _tagRepository.GetTopTags( contentID, languageID, contentTypes, count );

			// If a plugin returns null, the repository's list is used.
			IList<Tag> overridenTags = _pluginService.ExecuteFirst<IList<Tag>>( Hook.OnGetTopTags, tags );

			return overridenTags ?? tags;
		}

		#endregion

		#region Helpers

		public bool IsValid( string tag )
		{
			return !String.IsNullOrEmpty( tag ) && !tag.Contains( "," ); //Must be non-empty and not contain commas
		}

		/// <summary>
		/// Duplicates are kept. Example: [" b", "", null, "a "] becomes ["a", "b"]; null or empty
		/// input gives a new empty list.
		/// </summary>
		public IList<string> Clean( IList<string> tags )
		{
			if ( tags != null && tags.Count > 0 ) {
				List<string> temp = tags.ToList();
				temp.RemoveAll( x => String.IsNullOrEmpty( x ) || String.IsNullOrEmpty( x.Trim() ) ); //Remove all nulls (or all whitespace)

				tags = temp.ConvertAll( x => x.Trim() ).OrderBy( x => x ).ToList();
			} else {
				tags = new List<string>();
			}

			return tags;
		}

		/// <summary>
		/// Order does not matter because both sides are sorted, but counts do: ["a", "a"] and ["a"]
		/// differ, while null equals an empty list.
		/// </summary>
		public bool AreEquivalent( IList<string> first, IList<string> second )
		{
			return Clean( first ).SequenceEqual( Clean( second ) );
		}

		public string ToTagString( IList<string> tags )
		{
			tags = Clean( tags );
			return CollectionHelper.Join( tags, ", ", x => x );
		}

		public IList<string> FromTagString( string tags )
		{
			if ( String.IsNullOrEmpty( tags ) ) {
				throw new ArgumentNullException( "tags" );
			}

			// Example: "b, a" splits into ["b", " a"] and cleans to ["a", "b"], which reverses
			// what ToTagString produces.
			return Clean( tags.Split( ',' ).ToList() );
		}

		#endregion
	}
}
