<script type="text/javascript">
// TinyMCE is served as tiny_mce_gzip.js: load the minified themes and plugins beside it
tinymce.suffix = ".min";
</script>
