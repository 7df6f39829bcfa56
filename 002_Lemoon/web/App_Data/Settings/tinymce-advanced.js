tinymce.init({
  selector: "textarea.tinymce-advanced",
  plugins: "lists paste code table charmap hr searchreplace",
  external_plugins: {
    lemoonlink: "../../tinymce/plugins/lemoonlink/plugin.js",
    lemoonimage: "../../tinymce/plugins/lemoonimage/plugin.js"
  },
  toolbar: "undo redo | styleselect | bold italic underline | alignleft aligncenter alignright | bullist numlist outdent indent | lemoonlink unlink lemoonimage | table | code",
  relative_urls: false
});
