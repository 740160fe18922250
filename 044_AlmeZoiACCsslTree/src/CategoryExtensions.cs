using System;
using System.Collections.Generic;
using System.Linq;

using AlmeZo.iAC.CsslTree.Nodes;
using AlmeZo.iAC.CsslTree.Util;

namespace AlmeZo.iAC.CsslTree
{
    public static class CategoryExtensions
    {
        public static bool IsParentCategory(this ICategory category)
        {
            return category is ParentCategory;
        }

        public static IEnumerable<ICategory> GetCategories(this ICategory category)
        {
            var category1 = category as ParentCategory;
            if (category1 != null)
            {
                return category1.Categories;
            }
            else
            {
                return Enumerable.Empty<ICategory>();
            }
        }

        public static IEnumerable<Vendor> GetVendors(this ICategory category)
        {
            var category1 = category as Category;
            if (category1 != null)
            {
                return category1.Vendors;
            }
            else
            {
                return Enumerable.Empty<Vendor>();
            }
        }

        public static IEnumerable<string> GetTopVendors(this ICategory category)
        {
            var category1 = category as Category;
            if (category1 != null)
            {
                return category1.TopVendorNames;
            }
            else
            {
                return Enumerable.Empty<string>();
            }
        }

        public static IEnumerable<ICategory> SelfAndParents(this ICategory category)
        {
            // Walking stops at the first parent that is not an ICategory, such as the tree itself.
            for (var cat = category; cat != null; cat = cat.ParentNode as ICategory)
            {
                yield return cat;
            }
        }

        /// <summary>
        /// Returns the category name for the specified locale if available, otherwise in English, 
        /// or the internal name (which is always locale-neutral) if nothing else is available.
        /// </summary>
        public static string GetLocalizedName(this ICategory category, string locale = "en", string defaultLocale = "en")
        {
            string result = "";
            var names = category.Names;
            // Falls back from the requested locale to the default locale, then to Name, then to an
            // empty string; a null Names map skips both lookups.
            if (names == null || !names.TryGetValue(locale, out result) && !names.TryGetValue(defaultLocale, out result))
            {
                result = category.Name ?? "";
            }
            return result;
        }

        /// <summary>
        /// In the source selectors within <paramref name="source"/>, looks for
        /// the next ones with a certain Selector type whose Id is at most one
        /// longer than the parent's Id. A wrapped enumerator is passed to
        /// the <paramref name="selectFn"/> which represents all Selector-KeyValuePairs
        /// enumerated from the <paramref name="source"/> once a Selector is
        /// encountered whose type matches the <paramref name="selectorType"/> and
        /// whose Id is at most one longer than the parent's Id. The enumeration
        /// ends at the first Selector that is no child of the parent.
        /// </summary>
        /// <returns>an Enumerable which returns the result of the <paramref name="selectFn"/></returns>
        static IEnumerator<T> SelectChildNodes<T>(StackedEnumerator<KeyValuePair<long, Selector>> source, string selectorType, Func<StackedEnumerator<KeyValuePair<long, Selector>>, StackedEnumerator<KeyValuePair<long, Selector>>, T> selectFn)
        {
            if (source.Disposed) throw new InvalidOperationException("source is alread disposed.");

            Selector parentSelector = source.Current.Value;
            // The limit is one segment longer than the parent's Id; a null parent gives 1, so only
            // top-level selectors qualify.
            int currentParentIdLength = (parentSelector?.Id?.Count() ?? 0) + 1;
            while (source.MoveNext())
            {
                // The first selector that is not a child ends this level; it is pushed back so the
                // caller's enumeration sees it again.
                if (parentSelector != null && !source.Current.Value.IsChildTo(parentSelector))
                {
                    source.PushBack(source.Current);
                    yield break;
                }
                // Deeper descendants of matching type are skipped here; they are reached through
                // the wrapped source of their own parent.
                if (source.Current.Value.Type == selectorType && source.Current.Value.Id.Count() <= currentParentIdLength)
                {
                    // cull the tail after the child selectors
                    using (var wrappedSource = new StackedEnumerator<KeyValuePair<long, Selector>> {UndisposableStack = true}
                        .PushBack(source)
                        .PushBack(source.Current))
                    {
                        // keep track of which enumerators had been pushed to the 'wrappedEnumerator' stack
                        // to be able to push them back to the top-level enumerator.
                        var initialStack = wrappedSource.Stack.ToArray();
                        // The caller may leave the wrapped source partly consumed; this runs only
                        // when the next element of this enumerator is requested.
                        yield return selectFn(source, wrappedSource);
                        // push any enumerators remaining on the wrapped enumerator to the top of the source enumerator's stack
                        foreach(var it in wrappedSource.Stack.SkipWhile(item => initialStack.Any(i => i == item)))
                            source.PushBack(it);
                    }
                }
            }
        }

        internal static IEnumerator<ICategory> SelectCategories(this StackedEnumerator<KeyValuePair<long, Selector>> sourceEnumerator, CsslTree tree, ICategory parentCategory = null)
        {
            return SelectChildNodes<ICategory>(sourceEnumerator, "category",
                (source, wrappedSource) =>
                {
                    ICategory c;
                    KeyValuePair<long,Selector> peek;
                    // Peeking advances the source and pushes the peeked element back, so InitFrom
                    // still starts at the current selector.
                    if (source.LookAhead(out peek) && peek.Value.Type == "category" && peek.Value.IsChildTo(source.Current.Value))
                    {
                        // A category whose next selector is a child category becomes a
                        // ParentCategory; otherwise it holds vendors.
                        c = new ParentCategory {Parent = parentCategory ?? (INode) tree, ParentTree = tree};
                    }
                    else
                    {
                        c = new Category { Parent = parentCategory ?? (INode)tree, ParentTree = tree };
                    }
                    return c.InitFrom(wrappedSource);
                });
        }

        /// <summary>
        /// Returns a StackedEnumerator for the specified category.
        /// 
        /// The enumerator will contain a stack of enumerators until all
        /// lower-level (=higher-level category) elements have been enumerated
        /// through.
        /// </summary>
        /// <exception cref="ArgumentException">If an enumerator was requested on a childless category.</exception>
        internal static StackedEnumerator<KeyValuePair<long, Selector>> GetReadableSource(this ICategory category)
        {
            KeyValuePair<long, Selector> current;
            // The cached source is reused only while it still sits on this category's own
            // selector; otherwise enumeration restarts from the tree.
            if (category.Source.Disposed || !category.Source.TryGetCurrent(out current) || current.Key != category.SourceSelector.Key)
            {
                var newSource = category.ParentTree.GetRemainingSelectorsFrom(category.SourceSelector.Key);
                
                // MoveNext positions the new source on its first selector, which SelectChildNodes
                // reads as the parent.
                if (!newSource.MoveNext()) throw new ArgumentException(
                    $"Category '{category.GetLocalizedName()}' has no children to iterate.");

                category.Source = newSource;
            }
            return category.Source;
        }

        internal static IEnumerator<ICategory> SelectCategories(this ICategory category)
        {
            // Plain categories have no sub-categories, so they get an empty enumerator without
            // touching the source.
            return category is ParentCategory
                ? SelectCategories(category.GetReadableSource(), category.ParentTree, category)
                : Enumerable.Empty<ICategory>().GetEnumerator();
        }

        internal static IEnumerator<Vendor> SelectVendors(this ICategory category)
        {
            return SelectChildNodes(category.GetReadableSource(), "vendor",
                (source, wrappedSource) => {
                    // Parent is null when the category is a ParentCategory.
                    return new Vendor { Parent = category as Category }
                    .InitFrom(wrappedSource);
                });
        }
    }
}
