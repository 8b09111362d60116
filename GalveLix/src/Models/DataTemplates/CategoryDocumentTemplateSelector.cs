/*
 * Picks the row template for a list that mixes categories and documents. Category items get the
 * category cell. Document items whose GetDocumentType is Video get the video cell, and other
 * documents get the document cell. The three DataTemplate objects are built once per selector, and
 * the same instances are handed back on every call. The static SelectTemplate makes the same
 * choice against a given selector instance, but returns the document template instead of null for
 * any other item.
 */
using GalveLix.Models.Enums;
using Xamarin.Forms;

namespace GalveLix.Models.DataTemplates
{
    public class CategoryDocumentTemplateSelector : DataTemplateSelector
    {
        readonly DataTemplate categoryTemplate;
        readonly DataTemplate documentTemplate;
        readonly DataTemplate videoTemplate;

        public CategoryDocumentTemplateSelector()
        {
            // Retain instances!
            categoryTemplate = new DataTemplate(typeof(CategoryViewCell));
            documentTemplate = new DataTemplate(typeof(DocumentViewCell));
            videoTemplate = new DataTemplate(typeof(VideoViewCell));
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item is Category)
            {
                return categoryTemplate;
            }
            else if (item is Document)
            {
                if(((Document)item).GetDocumentType() == DocumentType.Video)
                {
                    return videoTemplate;
                }

                return documentTemplate;
            }

            // An item that is neither a Category nor a Document gets no template from this
            // override.
            return null;
        }

        public static DataTemplate SelectTemplate(CategoryDocumentTemplateSelector instance, object item, BindableObject container)
        {
            if (item is Category) { return instance.categoryTemplate; }
            if (item is Document)
            {
                if (((Document)item).GetDocumentType() == DocumentType.Video)
                {
                    return instance.videoTemplate;
                }

                return instance.documentTemplate;
            }
            return instance.documentTemplate;
        }
    }
}
