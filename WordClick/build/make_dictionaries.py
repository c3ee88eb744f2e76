"""Makes Assets/<Name>.Dictionary.compr from Debian's word lists, in the format Dictionary reads:
gzip of one first line holding a single root element with <l n="code point" c="count"/> per
letter, then the lower-case words of letters only, one a line, LF, sorted by code unit."""
import gzip, os, sys

LISTS = {"English": "american-english", "German": "ngerman", "Spanish": "spanish", "Swedish": "swedish"}

def read_words(path):
    data = open(path, "rb").read()
    try:
        text = data.decode("utf-8")
    except UnicodeDecodeError:
        text = data.decode("latin-1")
    return {w.lower() for w in text.split("\n") if w.isalpha()}

def main(out_dir):
    for name, list_name in LISTS.items():
        words = sorted(read_words(os.path.join("/usr/share/dict", list_name)),
                       key=lambda w: w.encode("utf-16-be"))
        counts = {}
        for w in words:
            for ch in w:
                counts[ch] = counts.get(ch, 0) + 1
        header = "<d>" + "".join('<l n="%d" c="%d"/>' % (ord(ch), c) for ch, c in sorted(counts.items())) + "</d>"
        with gzip.open(os.path.join(out_dir, name + ".Dictionary.compr"), "wb") as out:
            out.write(("\n".join([header] + words) + "\n").encode("utf-8"))

main(sys.argv[1])
