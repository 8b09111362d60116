using System.Collections.Generic;
using System.Linq;
using GalveLix.Models;
using GalveLix.Models.DataTemplates;
using GalveLix.Screens;
using Xamarin.Forms;

namespace GalveLix.Helpers.Controls
{
  /// <summary>
  /// A category's content, its subcategories first and then its documents, or a list of found
  /// documents. A tapped category opens in a CategoryPage, a tapped document full screen.
  /// </summary>
  public class CategoryList : ListView
  {
    private Page page;

    public CategoryList(ListViewCachingStrategy cachingStrategy) : base(cachingStrategy)
    {
      ItemTemplate = new CategoryDocumentTemplateSelector();
      HasUnevenRows = true;
      SeparatorVisibility = SeparatorVisibility.None;
      BackgroundColor = Color.Transparent;
      IsPullToRefreshEnabled = true;
      ItemTapped += OnItemTapped;
    }

    /// <summary>
    /// Shows the category's content; page is the one that opens what is tapped.
    /// </summary>
    public void InitCategory(Category category, Page page)
    {
      this.page = page;
      SetDataset(category);
    }

    /// <summary>
    /// Shows the documents; page is the one that opens what is tapped.
    /// </summary>
    public void InitSearch(List<Document> documents, Page page)
    {
      this.page = page;
      SetDataset(documents);
    }

    public void SetDataset(List<Document> documents)
    {
      ItemsSource = documents;
    }

    /// <summary>
    /// The category's subcategories, then its documents, found by id among the loaded ones.
    /// </summary>
    public void SetDataset(Category category)
    {
      var items = new List<object>();
      if (category.Categories != null)
      {
        items.AddRange(category.Categories);
      }
      if (category.DocumentIds != null)
      {
        var documents = DocumentsHolder.Instance().GetDocuments();
        items.AddRange(category.DocumentIds
          .Select(id => documents.FirstOrDefault(document => document.Id == id))
          .Where(document => document != null));
      }
      ItemsSource = items;
    }

    private void OnItemTapped(object sender, ItemTappedEventArgs e)
    {
      if (e.Item is Category category)
      {
        page.Navigation.PushAsync(new CategoryPage(category));
      }
      else if (e.Item is Document document)
      {
        page.Navigation.PushAsync(new WebFullscreenMediaPage(document.ContentUrl, document.Name));
      }
      SelectedItem = null;
    }
  }
}
