# Builds StreamDir.exe and, beside it, the Linux stand-in for kernel32's stream functions.
all: bin/StreamDir.exe bin/libkernel32.so bin/StreamDir.exe.config

bin:
	mkdir -p bin

bin/StreamDir.exe: src/*.cs | bin
	mcs -out:$@ src/*.cs

bin/libkernel32.so: stubs/kernel32.c | bin
	cc -shared -fPIC -o $@ $<

bin/StreamDir.exe.config: stubs/StreamDir.exe.config | bin
	cp $< $@

test: all
	tests/run

.PHONY: all test
